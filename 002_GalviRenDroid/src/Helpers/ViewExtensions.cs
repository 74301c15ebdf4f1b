/*
 * Extension methods that start one-second alpha animations on a view and return the animator so
 * callers can chain more calls. AlphaOutScaleUpAndRemove also grows the view fivefold and detaches
 * it when the animation ends.
 */
using Android.Views;
using Java.Lang;

namespace GalviRen.Droid.Helpers
{
    public static class ViewExtensions
    {
        public static ViewPropertyAnimator AlphaOutScaleUpAndRemove(this View viewToAnimate)
        {
            return viewToAnimate.Animate().Alpha(0f).ScaleX(5f).ScaleY(5f).SetDuration(1000).WithEndAction(new Runnable(() =>
            {
                // When the animation ends, the view is hidden and removed from its parent, which
                // must be a ViewGroup for the cast to succeed.
                viewToAnimate.Visibility = ViewStates.Gone;
                ((ViewGroup)viewToAnimate.Parent).RemoveView(viewToAnimate);
            }));
        }

        public static ViewPropertyAnimator Hide(this View viewToAnimate)
        {
            return viewToAnimate.Animate().Alpha(0f).SetDuration(1000);
        }

        public static ViewPropertyAnimator Show(this View viewToAnimate)
        {
            return viewToAnimate.Animate().Alpha(1f).SetDuration(1000);
        }

    }
}
