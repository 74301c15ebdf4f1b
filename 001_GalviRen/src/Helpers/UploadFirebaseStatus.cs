/*
 * Tracks a pair of uploads, one video and one image, by request id, storing each download URL as
 * its completion is reported. IsCompleted is true only after SetRequestCompleted has been called
 * with both ids; an unknown id changes nothing.
 */
namespace GalviRen.Helpers
{
    public class UploadFirebaseStatus
    {
        public int VideoRequestId { get; private set; }
        public int ImageRequestId { get; private set; }
        public string VideoDownloadUrl { get; private set; }
        public string ImageDownloadUrl { get; private set; }
        public string VideoPath { get; private set; }
        private bool videoUploadCompleted;
        private bool imageUploadCompleted;
        public UploadFirebaseStatus (int pVideoRequestId, int pImageRequestId, string pVideoPath)
        {
            VideoRequestId = pVideoRequestId;
            ImageRequestId = pImageRequestId;
            VideoPath = pVideoPath;
        }

        public void SetVideoRequestId(int id) {
            VideoRequestId = id;
        }

        public void SetRequestCompleted(int requestId, string url)
        {
            // Both checks run, so if the two ids are equal a single call completes both uploads
            // with the same URL.
            if (requestId == VideoRequestId)
            {
                videoUploadCompleted = true;
                VideoDownloadUrl = url;
            }
            if (requestId == ImageRequestId)
            {
                imageUploadCompleted = true;
                ImageDownloadUrl = url;
            }
        }

        public bool IsCompleted()
        {
            return videoUploadCompleted && imageUploadCompleted;
        }
    }
}
