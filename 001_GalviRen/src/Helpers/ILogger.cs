/*
 * Logs messages under a context label; errors also pass an exception.
 */
using GalviRen;
using System;

namespace GalviRen.Helpers
{
    public interface ILogger
    {
        void Log(string context, string message);
        void LogError(string context, string message, Exception ex);
    }
}
