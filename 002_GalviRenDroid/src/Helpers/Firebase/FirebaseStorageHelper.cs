/*
 * Uploads local files to Firebase Storage under a videos or thumbnails folder and reports each
 * outcome through two events. Both UploadFromFile overloads start a PutFile task and register this
 * object for its success and failure callbacks. The first overload tags the upload with an
 * UploadRequestId custom metadata entry. OnSuccess reads that entry back to raise UploadCompleted
 * with the stored name, the download URL and the id, so callers can tell concurrent uploads apart.
 * The storage references are static and shared by every instance.
 */
using Android.Gms.Tasks;
using Android.Net;
using Firebase.Storage;
using GalviRen.Helpers;
using System;

namespace GalviRen.Droid.Helpers.Firebase
{
    public enum FileType { Video, Thumbnail }

    public class FirebaseStorageHelper : Java.Lang.Object, IOnSuccessListener, IOnFailureListener
    {
        private const string TAG = "FirebaseStorageHelper";
        private ILogger logger = new Logger();

        private static FirebaseStorage storage;
        private static StorageReference rootRef;
        private static StorageReference videosRef;
        private static StorageReference thumbnailsRef;

        public event Action<string, Android.Net.Uri, int> UploadCompleted;
        public event Action<string> UploadFailed;


        public FirebaseStorageHelper()
        {
            // Each reference is created only while still null, so later instances reuse the ones
            // set up by the first.
            if (storage == null)
            {
                storage = FirebaseStorage.Instance;
            }

            if (rootRef == null)
            {
                rootRef = storage.GetReferenceFromUrl("gs://sample-project.example");
            }

            if (videosRef == null)
            {
                videosRef = rootRef.Child("videos");
            }

            if (thumbnailsRef == null)
            {
                thumbnailsRef = rootRef.Child("thumbnails");
            }
        }

        public void UploadFromFile(Android.Net.Uri file, string fileName, FileType type, int uploadRequestId)
        {
            StorageReference sRef = null;
            switch (type)
            {
                case FileType.Video:
                    sRef = videosRef.Child(fileName);
                    break;
                case FileType.Thumbnail:
                    sRef = thumbnailsRef.Child(fileName);
                    break;
            }
            // The id is stored as a string because custom metadata holds string values; OnSuccess
            // parses it back to an int.
            var metaData = new StorageMetadata.Builder().SetCustomMetadata("UploadRequestId", uploadRequestId.ToString()).Build();
            var uploadTask = sRef.PutFile(file, metaData);
            uploadTask.AddOnSuccessListener(this);
            uploadTask.AddOnFailureListener(this);
        }

        /// <summary>
        /// This overload takes caller-built metadata. OnSuccess raises UploadCompleted only if that
        /// metadata carries an UploadRequestId entry.
        /// </summary>
        public void UploadFromFile(Android.Net.Uri file, string fileName, FileType type, StorageMetadata metaData)
        {
            StorageReference sRef = null;
            switch (type)
            {
                case FileType.Video:
                    sRef = videosRef.Child(fileName);
                    break;
                case FileType.Thumbnail:
                    sRef = thumbnailsRef.Child(fileName);
                    break;
            }
            var uploadTask = sRef.PutFile(file, metaData);
            uploadTask.AddOnSuccessListener(this);
            uploadTask.AddOnFailureListener(this);
        }

        /// <summary>
        /// Only the message is passed on, with no request id, so subscribers cannot tell which
        /// upload failed.
        /// </summary>
        public void OnFailure(Java.Lang.Exception e)
        {
            logger.Log(TAG, $"Error uploading ! {e.LocalizedMessage} {e.StackTrace}");
            UploadFailed?.Invoke(e.LocalizedMessage);
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            const string uploadRequestId = "UploadRequestId";
            var snapshot = result as UploadTask.TaskSnapshot;
            // A result that is not an upload snapshot, or an upload without a request id, raises
            // no event.
            if (snapshot != null)
            {
                var resultMetadata = snapshot.Metadata;
                var metadataResult = resultMetadata.GetCustomMetadata(uploadRequestId);
                if (!string.IsNullOrEmpty(metadataResult))
                {
                    var id = int.Parse(metadataResult);
                    UploadCompleted?.Invoke(resultMetadata.Name, resultMetadata.DownloadUrl, id);
                }
            }
        }
    }
}
