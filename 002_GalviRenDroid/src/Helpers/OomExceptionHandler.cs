/*
 * Writes a heap dump when the app crashes from running out of memory, then lets the crash continue
 * as before. Install saves the process-wide default uncaught-exception handler and replaces it
 * with this one. On a crash, the exception and its chain of causes are searched for an
 * OutOfMemoryError. If one is found, an hprof dump goes to a fixed file in the app's files
 * directory. Every exception is then passed to the saved handler.
 */
using System;
using Android.Content;
using Android.OS;
using Java.IO;
using Java.Lang;
using static Java.Lang.Thread;

namespace GalviRen.Droid.Helpers
{
    public class OomExceptionHandler : Java.Lang.Object, IUncaughtExceptionHandler
    {
        static string FILENAME = "out-of-memory.hprof";

        private IUncaughtExceptionHandler defaultHandler;
        private Context context;

        public static void Install (Context context)
        {
            IUncaughtExceptionHandler defaultHandler = Java.Lang.Thread.DefaultUncaughtExceptionHandler;
            // The check stops a second Install from wrapping the handler around itself, which
            // would chain to it and dump the heap twice per crash.
            if (defaultHandler is OomExceptionHandler)
                return;

            Java.Lang.Thread.DefaultUncaughtExceptionHandler = new OomExceptionHandler (defaultHandler, context);
        }

        public OomExceptionHandler (IUncaughtExceptionHandler defaultHandler, Context context)
        {
            this.defaultHandler = defaultHandler;
            this.context = context;
        }

        public void UncaughtException(Java.Lang.Thread thread, Throwable ex)
        {
            if (ContainsOom (ex))
            {
                // The path is the same on every crash, under the app's private files directory.
                File targetFile = new File (context.FilesDir, FILENAME);
                try
                {
                    Debug.DumpHprofData (targetFile.AbsolutePath);
                }
                catch (Throwable) { }
            }

            this.defaultHandler.UncaughtException (thread, ex);
        }

        private bool ContainsOom (Throwable ex)
        {
            // The search walks the Cause chain, so a RuntimeException wrapping an OutOfMemoryError
            // still counts.
            while (ex != null) {
                if (ex is OutOfMemoryError)
                    return true;
                ex = ex.Cause;
            }
            return false;
        }
    }
}
