/*
 * Builds and shows a modal spinner dialog. It inflates the progress_dialog layout, tints the
 * spinner, and makes the window background transparent so only the layout shows. The dialog is
 * returned so the caller can dismiss it.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using GalviRen.Droid.Helpers;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace GalviRen.Droid.Helpers.UI
{
    public class CustomProgressDialog
    {
        public static AlertDialog ShowProgressDialog(Activity activity)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(activity);
            var view = ((LayoutInflater)activity.BaseContext.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.progress_dialog, null);
            var mProgressBar = (ProgressBar)view.FindViewById(Resource.Id.progressBar);
            mProgressBar.IndeterminateDrawable.SetColorFilter(Color.ParseColor("#FFFFFF"), PorterDuff.Mode.Multiply);
            builder.SetView(view);
            // The dialog cannot be cancelled by the back button or an outside touch, so it closes
            // only when the caller dismisses it.
            builder.SetCancelable(false);
            AlertDialog dialog = builder.Create();
            // The window background is set after Create, when the dialog's Window exists.
            dialog.Window.SetBackgroundDrawableResource(Resource.Color.transparent);
            dialog.Show();
            return dialog;
        }
    }
}
