/*
 * Resolves a bare file name to a full local file path.
 */
namespace GalviRen.RecordingDb
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
    }
}
