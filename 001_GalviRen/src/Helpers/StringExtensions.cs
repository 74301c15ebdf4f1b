/*
 * String helpers for file names, plus a degrees-to-radians conversion on double.
 */
using System;
using System.Collections.Generic;

namespace GalviRen.Helpers
{
    public static class StringExtensions
    {
        public static string FirstLetterToUpper(this string str)
        {
            if (str == null)
                return null;

            // Single-character strings go through ToUpper, and an empty string comes back empty.
            if (str.Length > 1)
                return char.ToUpper(str[0]) + str.Substring(1);

            return str.ToUpper();
        }

        public static string StripExtension(this string str) {
            if (str == null)
                return null;

            int idx = str.LastIndexOf(".");
            // idx > 0 keeps names that start with a dot, such as ".config", whole.
            if (idx > 0)
                return str.Remove(idx);

            return str;
        }

        public static double ConvertDegreesToRadians(this double degrees)
        {
            return (Math.PI / 180) * degrees;
        }


        public static string GetFileNameFromPath(this string path) {
            // Throws on null; a path like "/a.mp4", with its slash at index 0, comes back
            // unchanged.
            int idx = path.LastIndexOf("/");
            if (idx > 0)
                return path.Substring(idx + 1);
            
            return path;
        }
    }
}
