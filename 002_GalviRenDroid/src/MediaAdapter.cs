/*
 * Supplies an Android adapter view with one view per Media item, showing its title and a
 * Glide-loaded thumbnail. GetView reuses recycled views by storing a holder of the title and image
 * views in the view's Tag, and inflates a new layout only when no holder is found. With the
 * one-argument constructor the list stays null and Count reports zero, so the adapter shows
 * nothing.
 */
using Android.App;
using Android.Content;
using Android.Views;
using GalviRen.Entities;
using System;
using System.Collections.Generic;
using Android.Widget;
using Com.Bumptech.Glide;

namespace GalviRen.Droid
{
    class MediaAdapter : BaseAdapter
    {
        private Context context;
        private List<Media> medias;
        public MediaAdapter(Context context)
        {
            this.context = context;
        }
        public MediaAdapter(Context context,List<Media> medias)
        {
            this.context = context;
            this.medias = medias;
        }
        public override Java.Lang.Object GetItem(int position)
        {
            // Returns the position itself, not the Media at that position.
            return position;
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }
        #region implemented abstract members of BaseAdapter

        public override Android.Views.View GetView(int position, Android.Views.View view, Android.Views.ViewGroup parent)
        {
            
            // Assumes medias is not null, which holds whenever Count is above zero.
            var value = medias[position];
            // A recycled view carries its holder in Tag, so the FindViewById lookups below run
            // only once per inflated view.
            var holder = view != null ? view.Tag as MediaAdapterViewHolder : null;

            if (holder == null)
            {
                holder = new MediaAdapterViewHolder();
				view = ((LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.carousel_item, parent, false);
                holder.Title = view.FindViewById<TextView>(Resource.Id.title);
                holder.Thumbnail = view.FindViewById<ImageView>(Resource.Id.itemImage);
                view.Tag = holder;
            }
            holder.Title.Text = value.ProviderMetaData.Title;
            // Thumbnail(0.5f) has Glide show a half-size version of the image while the full one
            // loads.
            Glide.With(context).Load(value.ProviderMetaData.ThumbnailUrl).Thumbnail(0.5f).Into(holder.Thumbnail);
            // Turning off focus and clicks on the image lets touches and focus go to the item
            // itself rather than the image.
            holder.Thumbnail.Focusable = false;
            holder.Thumbnail.FocusableInTouchMode = false;
            holder.Thumbnail.Clickable = false;
            return view;
        }
        #endregion

        #region implemented abstract members of Adapter

        public override int Count
        {
            get
            {
                if (medias != null)
                    return medias.Count;
                else
                    return 0;
            }
        }
        #endregion


    }

    class MediaAdapterViewHolder : Java.Lang.Object
    {
        public TextView Title { get; set; }
        public ImageView Thumbnail { get; set; }
        public string Url { get; set; }
    }
}
