/*
 * Expandable-list adapter with one group per MediaGroup, labelled by mediaGroupName. The children
 * are the entries of that group's mediaGroupList, each shown by getArtistNameProper. One selected
 * child is kept as a pair of group and child indices. SetSelectedItem changes the pair and
 * redraws, and GetChildView shows the mark only on the matching row.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using GalviRen.Entities;

namespace GalviRen.Droid
{
    /// <summary>
    /// Expandable list of the beats: a group for each beatmaker with its beats, the chosen beat
    /// marked.
    /// </summary>
    public class TracksAdapter : BaseExpandableListAdapter
    {
        private Activity context;
        private List<MediaGroup> groups;
        /// <summary>
        /// -1 for both means nothing is selected, since no row has those indices.
        /// </summary>
        private int selectedGroup = -1;
        private int selectedChild = -1;

        public TracksAdapter(Activity context, List<MediaGroup> groups)
        {
            this.context = context;
            this.groups = groups;
        }

        public void SetSelectedItem(int groupPosition, int childPosition)
        {
            selectedGroup = groupPosition;
            selectedChild = childPosition;
            // Redraws the visible rows so the mark moves to the new selection.
            NotifyDataSetChanged();
        }

        public override int GroupCount
        {
            get { return groups.Count; }
        }

        public override int GetChildrenCount(int groupPosition)
        {
            // A group whose list is null has zero children.
            return groups[groupPosition].mediaGroupList?.Count ?? 0;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            // A recycled view is reused as it is, and only its name text is replaced.
            var view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.track_group, parent, false);
            view.FindViewById<TextView>(Resource.Id.trackGroupName).Text = groups[groupPosition].mediaGroupName;
            return view;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            var view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.track_item, parent, false);
            view.FindViewById<TextView>(Resource.Id.trackName).Text = groups[groupPosition].mediaGroupList[childPosition].getArtistNameProper();
            // The mark is set on every bind because a recycled row may carry the previous
            // visibility. Invisible rather than Gone keeps the mark's space, so all rows stay
            // aligned.
            view.FindViewById<ImageView>(Resource.Id.trackSelected).Visibility = groupPosition == selectedGroup && childPosition == selectedChild ? ViewStates.Visible : ViewStates.Invisible;
            return view;
        }
    }
}
