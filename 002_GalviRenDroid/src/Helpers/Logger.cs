/*
 * Sends log lines to Android's log, using the context string as the tag; errors append the
 * exception's full text after the message.
 */
using System;
using GalviRen.Helpers;

namespace GalviRen.Droid.Helpers
{
    public class Logger : ILogger
    {
        public void Log(string context, string message)
        {
            Android.Util.Log.Debug(context, message);
        }

        public void LogError(string context, string message, Exception ex)
        {
            Android.Util.Log.Error(context, $"{message} {ex}");
        }
    }
}
