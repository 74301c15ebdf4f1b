/*
 * Subscribes to the shared-videos node of a Firebase Realtime Database and turns each snapshot
 * into FirebaseItem objects. GetItems registers this object as a value listener. The database then
 * calls OnDataChange with the whole node, which rebuilds the cached list and raises
 * FirebaseItemAdded with the items sorted newest first. Cancellation is ignored.
 */
using Firebase.Database;
using GalviRen.Entities;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviRen.Droid.Helpers.Firebase
{
    public class FirebaseRTDatabase : Java.Lang.Object, IValueEventListener
    {
        public readonly string databaseUrl = "https://sample-project.example/";
        public readonly string sharedVideosKey = "sharedvideos";

        /// <summary>
        /// Cache that is cleared and refilled on each non-empty snapshot; subscribers only ever see
        /// a sorted copy of it.
        /// </summary>
        private List<FirebaseItem> sharedVideos = new List<FirebaseItem>();

        public delegate void AddedEventHandler(object sender, AddedEventArgs args);
        public event AddedEventHandler FirebaseItemAdded;

        public void OnFirebaseItemAdded()
        {
            // Items are sorted by Moment in descending order. Items whose moment failed to parse
            // keep the default value and sort last.
            var eventArgs = new AddedEventArgs(sharedVideos.OrderByDescending(x => x.Moment).ToList());
            FirebaseItemAdded?.Invoke(this, eventArgs);
        }

        public void GetItems()
        {
            // The listener stays attached, so OnDataChange runs with the current data and again
            // after later changes.
            FirebaseDatabase.Instance.GetReferenceFromUrl(databaseUrl).Child(sharedVideosKey).AddValueEventListener(this);
        }

        public void OnCancelled(DatabaseError error)
        {
        }

        public void OnDataChange(DataSnapshot snapshot)
        {
            // A missing or empty node keeps the previous list and raises no event.
            if (snapshot.Exists())
            {
                sharedVideos.Clear();

                foreach (var item in snapshot.Children.ToEnumerable())
                {
                    // Children with a null value are skipped. A field that is absent yields a null
                    // string rather than failing the item.
                    if (item.GetValue(true) != null)
                    {
                        var firebaseItem = new FirebaseItem
                        {
                            ArtistName = item.Child("artistName")?.GetValue(true)?.ToString(),
                            BeatmakerName = item.Child("beatMakerName")?.GetValue(true)?.ToString(),
                            BeatName = item.Child("beatName")?.GetValue(true)?.ToString(),
                            Key = item.Child("Key")?.GetValue(true)?.ToString(),
                            ImageUrl = item.Child("imageUrl")?.GetValue(true)?.ToString(),
                            VideoUrl = item.Child("videoUrl")?.GetValue(true)?.ToString(),
                            TypeOfVideo = item.Child("typeOfVideo")?.GetValue(true)?.ToString()
                        };

                        DateTime moment;
                        // An absent or unparseable moment leaves Moment at its default instead of
                        // dropping the item.
                        if (DateTime.TryParse(item.Child("moment")?.GetValue(true)?.ToString(), out moment))
                        {
                            firebaseItem.Moment = moment;
                        }

                        sharedVideos.Add(firebaseItem);
                    }
                }

                OnFirebaseItemAdded();
            }
        }
    }
}
