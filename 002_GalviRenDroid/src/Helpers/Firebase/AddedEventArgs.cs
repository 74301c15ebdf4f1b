/*
 * Event data carrying a list of FirebaseItem entries, set once in the constructor and exposed
 * read-only.
 */
using GalviRen.Entities;
using System;
using System.Collections.Generic;

namespace GalviRen.Droid.Helpers.Firebase
{
    public class AddedEventArgs : EventArgs
    {
        public List<FirebaseItem> FirebaseItems { get; }

        public AddedEventArgs(List<FirebaseItem> firebaseItems)
        {
            FirebaseItems = firebaseItems;
        }
    }
}
