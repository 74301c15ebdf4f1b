using Xunit;

namespace GalviRen.Tests
{
    /// <summary>
    /// Runs every test class tagged "Phone" one at a time and never alongside any other collection.
    /// </summary>
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection {}
}
