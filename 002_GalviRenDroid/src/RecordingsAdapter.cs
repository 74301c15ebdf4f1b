/*
 * Adapter for the recordings list over a list of RecordingWithWords. Each row is inflated from
 * recording_item and then reused through a holder kept in the view's Tag. On every bind, GetView
 * fills the thumbnail, the date, the beat name and whether the recording has words.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using GalviRen.Entities;
using GalviRen.Helpers;
using System.Collections.Generic;

namespace GalviRen.Droid
{
    /// <summary>
    /// Rows of the recordings list: thumbnail, date, beat name and whether words were used.
    /// </summary>
    class RecordingsAdapter : BaseAdapter
    {
        private Activity context;
        private List<RecordingWithWords> recordings;

        public RecordingsAdapter(Activity context, List<RecordingWithWords> recordings)
        {
            this.context = context;
            this.recordings = recordings;
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Returns the position itself, not the recording.
            return position;
        }

        public override long GetItemId(int position)
        {
            // The row ID is the recording's ID, not its position in the list.
            return recordings[position].Recording.ID;
        }

        public override int Count
        {
            // A null list counts as zero rows.
            get { return recordings != null ? recordings.Count : 0; }
        }

        public override View GetView(int position, View view, ViewGroup parent)
        {
            var value = recordings[position];
            // A recycled view that has no holder is not reused; a new row is inflated instead.
            var holder = view != null ? view.Tag as RecordingsAdapterViewHolder : null;

            if (holder == null)
            {
                holder = new RecordingsAdapterViewHolder();
                view = context.LayoutInflater.Inflate(Resource.Layout.recording_item, parent, false);
                holder.Thumbnail = view.FindViewById<ImageView>(Resource.Id.recordingThumbnail);
                holder.Date = view.FindViewById<TextView>(Resource.Id.recordingDate);
                holder.Beat = view.FindViewById<TextView>(Resource.Id.recordingBeat);
                holder.Words = view.FindViewById<TextView>(Resource.Id.recordingWords);
                view.Tag = holder;
            }
            // The thumbnail is reloaded from its file path every time a row is bound.
            holder.Thumbnail.SetImageURI(Android.Net.Uri.FromFile(new Java.IO.File(value.Recording.ThumbnailFilePath)));
            holder.Date.Text = value.Recording.RecordingDate.ToString("dd/MM/yyyy HH:mm");
            // Shows "-" when StripExtension gives null for the track name.
            holder.Beat.Text = value.Recording.TrackName.StripExtension() ?? "-";
            // A recording with zero words shows without_words; any other count shows with_words.
            holder.Words.Text = context.GetString(value.Words.Count == 0 ? Resource.String.without_words : Resource.String.with_words);
            return view;
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object because View.Tag can only hold Java objects.
    /// </summary>
    class RecordingsAdapterViewHolder : Java.Lang.Object
    {
        public ImageView Thumbnail { get; set; }
        public TextView Date { get; set; }
        public TextView Beat { get; set; }
        public TextView Words { get; set; }
    }
}
