/*
 * Lists login kinds; Unknown comes first, so it is the default value.
 */
namespace GalviRen.Helpers
{
    public enum LOGIN_TYPES {
        Unknown, Facebook, Google
    };
}
