/*
 * Builds ExoPlayer data sources that fetch over HTTP and copy what they read into a local file.
 * The factory only stores the user agent, transfer listener, content type predicate and path. Each
 * CreateDataSource call wraps a new DefaultHttpDataSource in a FileWritingDataSource aimed at that
 * path. The wrapper opens the HTTP source first and then creates the file, copies each positive
 * Read result into it, and closes both on Close.
 */
using System.IO;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Util;
using Uri = Android.Net.Uri;

namespace GalviRen.Droid.Helpers
{
    /// <summary>
    /// HTTP data sources that stream the beat and write every byte they read to the file at the
    /// given path, so a beat played to its end can be kept.
    /// </summary>
    public class CustomHttpDataSourceFactory : Java.Lang.Object, IDataSourceFactory
    {
        private string userAgent;
        private ITransferListener listener;
        private IPredicate contentTypePredicate;
        private string path;

        public CustomHttpDataSourceFactory(string userAgent, ITransferListener listener, IPredicate contentTypePredicate, string path)
        {
            this.userAgent = userAgent;
            this.listener = listener;
            this.contentTypePredicate = contentTypePredicate;
            this.path = path;
        }

        public IDataSource CreateDataSource()
        {
            // Every source made here writes to the same path, so a source opened later recreates
            // the file from its first byte.
            return new FileWritingDataSource(new DefaultHttpDataSource(userAgent, contentTypePredicate, listener), path);
        }

        private class FileWritingDataSource : Java.Lang.Object, IDataSource
        {
            private IDataSource upstream;
            private string path;
            private FileStream output;

            public FileWritingDataSource(IDataSource upstream, string path)
            {
                this.upstream = upstream;
                this.path = path;
            }

            public Uri Uri
            {
                get { return upstream.Uri; }
            }

            public long Open(DataSpec dataSpec)
            {
                long length = upstream.Open(dataSpec);
                // FileMode.Create truncates an existing file, so a second Open on this source
                // restarts the copy. The file is only created once the upstream open has returned
                // without throwing.
                output = new FileStream(path, FileMode.Create, FileAccess.Write);
                return length;
            }

            public int Read(byte[] buffer, int offset, int readLength)
            {
                int read = upstream.Read(buffer, offset, readLength);
                // Zero or a negative end-of-input result writes nothing; only the bytes actually
                // read, starting at offset, go to the file.
                if (read > 0)
                {
                    output.Write(buffer, offset, read);
                }
                return read;
            }

            public void Close()
            {
                upstream.Close();
                // Null when Open was never called or the upstream open threw before the file was
                // made.
                output?.Dispose();
                output = null;
            }
        }
    }
}
