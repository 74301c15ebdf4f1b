/*
 * Watches one directory and raises OnFileModified when a single named file in it is modified and
 * is not empty. The event carries the file name, the local time of the event and the file's size.
 * One constructor watches a fixed set of twelve event kinds; the other takes the caller's event
 * mask. Modify must be part of that mask, or the event never fires.
 */
using System;
using Android.OS;
using GalviRen.Helpers;
using Java.IO;

namespace GalviRen.Droid.Helpers
{
    public class FileModifiedEventArgs : EventArgs
    {
        public string Path { get; set; }
        public DateTime Moment { get; set; }
        public long FileSize { get; set; }
    }

    public class RecordingFileObserver : FileObserver
    {
        /// <summary>
        /// This is the default mask for the two-argument constructor; only Modify is acted on in
        /// OnEvent.
        /// </summary>
        static readonly FileObserverEvents _Events =
            FileObserverEvents.Access |
            FileObserverEvents.Attrib |
            FileObserverEvents.CloseNowrite |
            FileObserverEvents.CloseWrite |
            FileObserverEvents.Create |
            FileObserverEvents.Delete |
            FileObserverEvents.DeleteSelf |
            FileObserverEvents.Modify |
            FileObserverEvents.MoveSelf |
            FileObserverEvents.MovedFrom |
            FileObserverEvents.MovedTo |
            FileObserverEvents.Open;

        ILogger logger = new Logger();
        private const string tag = nameof(RecordingFileObserver);
        private string targetFileName;
        private string rootPathName;

        public RecordingFileObserver(string rootPath, string fileName) : base(rootPath, _Events)
        {
            logger.Log(tag, $"Watching : {rootPath}");
            rootPathName = rootPath;
            targetFileName = fileName;
        }

        public RecordingFileObserver(string rootPath, FileObserverEvents events, string fileName) : base(rootPath, events)
        {
            logger.Log(tag, $"Watching : {rootPath} : {events}");
            rootPathName = rootPath;
            targetFileName = fileName;
        }

        public event EventHandler<FileModifiedEventArgs> OnFileModified;
        public override void OnEvent(FileObserverEvents e, string path)
        {
            // FileObserver gives path relative to the watched directory, so it is compared with
            // the bare file name and not with a full path.
            if (path == targetFileName && e == FileObserverEvents.Modify)
            {
                // The time is taken before logging and before the size is read, so Moment stays as
                // close as possible to the event.
                DateTime now = DateTime.Now;
                logger.Log(tag, $"{path}:{e}");
                // The full path is rebuilt from the watched root and the name, to read the size.
                File f = new File($"{rootPathName}/{targetFileName}");
                // A zero-length file raises no event, e.g. right after it is created and
                // truncated.
                if (f.Length() > 0)
                    OnFileModified?.Invoke(this, new FileModifiedEventArgs { Path = path, FileSize = f.Length(), Moment = now });
            }
        }
    }
}
