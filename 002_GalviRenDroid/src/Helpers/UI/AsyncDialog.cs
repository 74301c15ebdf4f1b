/*
 * Shows an AlertDialog on the activity's UI thread and returns at once a task that completes with
 * the MessageResult bound to the button pressed, so it can be called from any thread and awaited.
 */
using System.Threading.Tasks;
using Android.App;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace GalviRen.Droid.Helpers.UI
{
    /// <summary>
    /// Alert dialog whose answer is awaited: the task ends with the result of the button pressed.
    /// </summary>
    public class AsyncDialog
    {
        public enum MessageResult { OK, NO, IGNORE, NONE }

        private Activity activity;

        public AsyncDialog(Activity activity)
        {
            this.activity = activity;
        }

        public Task<MessageResult> ShowDialog(string title, string message, bool cancelable, MessageResult positiveResult, string positiveText, MessageResult negativeResult, string negativeText)
        {
            // Passes a null neutralText and an icon of 0, so the dialog gets neither a neutral
            // button nor an icon.
            return ShowDialog(title, message, cancelable, positiveResult, positiveText, negativeResult, negativeText, MessageResult.NONE, null, 0);
        }

        public Task<MessageResult> ShowDialog(string title, string message, bool cancelable, MessageResult positiveResult, string positiveText, MessageResult negativeResult, string negativeText, MessageResult neutralResult, string neutralText, int icon)
        {
            // Each button completes the task with TrySetResult, so only the first result counts
            // and a later one is ignored instead of throwing.
            var result = new TaskCompletionSource<MessageResult>();
            activity.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(activity);
                builder.SetTitle(title);
                builder.SetMessage(message);
                builder.SetCancelable(cancelable);
                builder.SetPositiveButton(positiveText, (s, e) => result.TrySetResult(positiveResult));
                builder.SetNegativeButton(negativeText, (s, e) => result.TrySetResult(negativeResult));
                // The neutral button is added only when neutralText is not null.
                if (neutralText != null)
                {
                    builder.SetNeutralButton(neutralText, (s, e) => result.TrySetResult(neutralResult));
                }
                // An icon of 0 means no icon is set.
                if (icon != 0)
                {
                    builder.SetIcon(icon);
                }
                builder.Show();
            });
            // The task is returned before the UI thread has built the dialog, so the caller never
            // blocks.
            return result.Task;
        }
    }
}
