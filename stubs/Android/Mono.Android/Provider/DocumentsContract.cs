// Stand-in for Android.Provider.DocumentsContract: tree and document URIs (content://AUTHORITY/tree/ID/document/ID).
using System;
using Android.Content;

namespace Android.Provider
{
    public static partial class DocumentsContract
    {
        /// <summary>
        /// Ids are read as the unescaped path segment after "tree" or "document". A URI without
        /// that segment makes the getters throw IllegalArgumentException.
        /// </summary>
        public static Android.Net.Uri BuildDocumentUriUsingTree(Android.Net.Uri treeUri, string documentId) =>
            Android.Net.Uri.Parse($"content://{new System.Uri(treeUri.ToString()).Authority}/tree/{System.Uri.EscapeDataString(GetTreeDocumentId(treeUri))}/document/{System.Uri.EscapeDataString(documentId)}");
        public static string GetTreeDocumentId(Android.Net.Uri documentUri) => Segment(documentUri, "tree") ?? throw new Java.Lang.IllegalArgumentException("Invalid URI: " + documentUri);
        public static string GetDocumentId(Android.Net.Uri documentUri) => Segment(documentUri, "document") ?? throw new Java.Lang.IllegalArgumentException("Invalid URI: " + documentUri);
        public static bool IsDocumentUri(Context context, Android.Net.Uri uri) => uri != null && uri.ToString().StartsWith("content://") && Segment(uri, "document") != null;

        static string Segment(Android.Net.Uri uri, string name)
        {
            if (!System.Uri.TryCreate(uri?.ToString(), UriKind.Absolute, out var parsed)) return null;
            var segments = parsed.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var index = Array.IndexOf(segments, name);
            return index >= 0 && index + 1 < segments.Length ? System.Uri.UnescapeDataString(segments[index + 1]) : null;
        }
    }
}
