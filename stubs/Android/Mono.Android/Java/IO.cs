// Stand-in for Java.IO.File of Mono.Android, on the machine's file system.
using System;
using System.IO;

namespace Java.IO
{
    public partial class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(string parent, string child) { Path = System.IO.Path.Combine(parent, child); }
        public File(File parent, string child) : this(parent.Path, child) { }

        public string Path { get; }
        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        /// <summary>
        /// Symbolic links are not resolved here, unlike Java's canonical path, which resolves them.
        /// </summary>
        public string CanonicalPath => AbsolutePath;
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public long Length() => System.IO.File.Exists(Path) ? new FileInfo(Path).Length : 0;
        public override string ToString() => Path;

        public bool Delete()
        {
            if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
            if (Directory.Exists(Path) && Directory.GetFileSystemEntries(Path).Length == 0) { Directory.Delete(Path); return true; }
            return false;
        }

        public bool RenameTo(File dest)
        {
            try { System.IO.File.Move(Path, dest.Path, true); return true; }
            catch (IOException) { return false; }
        }
    }
}
