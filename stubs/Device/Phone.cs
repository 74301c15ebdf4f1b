// The stand-in phone's C# API: Start() runs the app's launcher activity, Command(line) answers each command of the README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Phone;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace GalviRen.Device
{
    public sealed class Phone : IDisposable
    {
        static Phone current;
        bool stopped;

        Phone() { }

        public string DataFolder => Host.DataFolder;

        public static Phone Start()
        {
            current?.Dispose();
            Host.Start(typeof(GalviRen.Droid.Resource).Assembly);
            current = new Phone();
            Settle();
            return current;
        }

        public void Dispose()
        {
            if (stopped)
                return;
            stopped = true;
            Host.Stop();
        }

        static void Settle()
        {
            for (int i = 0; i < 3; i++)
            {
                Host.Send(() => { });
                Thread.Sleep(50);
            }
        }

        public string Command(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "";
            if (words[0] == "quit")
            {
                Dispose();
                return "bye";
            }
            if (words[0] == "wait")
            {
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)));
                Settle();
                return "ok";
            }
            if (Host.Crash != null)
                return "the app has stopped: " + Host.Crash;
            string answer = null;
            Host.Send(() => answer = Run(words, line.Trim()));
            Settle();
            return answer ?? (Host.Crash != null ? "the app has stopped: " + Host.Crash : "ok");
        }

        string Run(string[] words, string line)
        {
            string rest = line.Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "screen": return Screen();
                case "tap": return Find<View>(rest, v => v.PerformClick() ? null : rest + " does nothing when tapped");
                case "touch": return Find<View>(rest, v => { v.PerformTouch(new MotionEvent { Action = MotionEventActions.Down }); v.PerformTouch(new MotionEvent { Action = MotionEventActions.Up }); return null; });
                case "pull": return Find<SwipeRefreshLayout>(rest, v => { v.Pull(); return null; });
                case "item":
                    return Find<AdapterView>(words[1], v =>
                    {
                        int n = int.Parse(words[2]);
                        if (n < 0 || n >= v.Rows.Count)
                            return "no row " + n + " in " + words[1];
                        v.PerformItemClick(v.Rows[n], n, n);
                        return null;
                    });
                case "child": return Find<AdapterView>(words[1], v => v.PerformChildClick(int.Parse(words[2]), int.Parse(words[3])) ? null : "no child " + words[2] + " " + words[3] + " in " + words[1]);
                case "menu": return Menu(rest);
                case "button": return Button(rest);
                case "result":
                    if (Host.Request == null)
                        return "no activity request is pending";
                    Host.Answer(words[1].ToUpperInvariant() == "OK", words.Length > 2 ? line.Substring(line.IndexOf(words[1]) + words[1].Length).Trim() : null);
                    return null;
                case "dismiss":
                    if (Host.Showcases.Count == 0)
                        return "no showcase is shown";
                    Host.Showcases.Last().PerformClick();
                    return null;
                case "back": return Back();
                default: return "unknown command: " + words[0];
            }
        }

        static IEnumerable<View> Roots()
        {
            foreach (var dialog in Enumerable.Reverse(Host.Dialogs).OfType<AlertDialog>())
                if (dialog.View != null)
                    yield return dialog.View;
            foreach (var popup in Enumerable.Reverse(Host.Popups))
                yield return popup;
            if (Host.Top != null)
                yield return Host.Top.Window.DecorView;
        }

        static string Find<T>(string name, Func<T, string> action) where T : View
        {
            var view = Host.Ids(name).SelectMany(id => Roots().Select(r => r.FindViewById(id))).FirstOrDefault(v => v != null) ?? Roots().Select(r => FindShown(r, name)).FirstOrDefault(v => v != null);
            if (view == null)
                return "no view " + name + " on screen";
            if (!(view is T found))
                return name + " is a " + view.GetType().Name + ", not a " + typeof(T).Name;
            return action(found);
        }

        static View FindShown(View view, string shown) => (view as ImageView)?.Image == shown || (view as TextView)?.Text.Trim() == shown ? view : view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).Select(i => FindShown(group.GetChildAt(i), shown)).FirstOrDefault(v => v != null) : null;

        static Menu BuildMenu(Activity activity)
        {
            var menu = new Menu();
            // The menu is rebuilt from OnCreateOptionsMenu on each use and OnPrepareOptionsMenu is
            // never called, unlike Android, which creates the menu once and calls
            // OnPrepareOptionsMenu before each showing.
            activity.OnCreateOptionsMenu(menu);
            foreach (var fragment in Fragments(activity).Where(f => f.HasOptionsMenu))
                fragment.OnCreateOptionsMenu(menu, activity.MenuInflater);
            return menu;
        }

        static IEnumerable<Fragment> Fragments(Activity activity) => activity.FragmentManager.Fragments.ToList();

        string Menu(string name)
        {
            var activity = Host.Top;
            if (activity == null)
                return "no activity";
            var item = BuildMenu(activity).FindItem(Host.Id(name));
            if (item == null)
                return "no menu item " + name;
            if (!activity.OnOptionsItemSelected(item))
                foreach (var fragment in Fragments(activity).Where(f => f.HasOptionsMenu).ToList())
                    if (fragment.OnOptionsItemSelected(item))
                        break;
            return null;
        }

        string Button(string text)
        {
            var dialog = Host.Dialogs.OfType<AlertDialog>().LastOrDefault();
            if (dialog == null)
                return "no dialog is shown";
            var button = dialog.Buttons.FirstOrDefault(b => string.Equals(b.Key, text, StringComparison.OrdinalIgnoreCase));
            if (button.Value == null)
                return "no button " + text + " in the dialog";
            // The dialog is dismissed before the button's handler runs here, while Android runs
            // the handler first and dismisses the dialog afterwards.
            dialog.Dismiss();
            button.Value();
            return null;
        }

        string Back()
        {
            var dialog = Host.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                if (!dialog.Cancelable)
                    return "the dialog can't be cancelled";
                dialog.Cancel();
                return null;
            }
            if (Host.Popups.Count > 0)
            {
                // Back removes the newest popup whatever its Focusable flag, while on Android only
                // a focusable popup is dismissed by the back key.
                Host.Popups.RemoveAt(Host.Popups.Count - 1);
                return null;
            }
            if (Host.Top == null)
                return "no activity";
            Host.Top.OnBackPressed();
            return null;
        }

        string Screen()
        {
            var text = new StringBuilder();
            var activity = Host.Top;
            if (activity == null)
                text.AppendLine("home screen: the app is closed");
            else
            {
                var label = activity.GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
                text.AppendLine($"activity: {activity.GetType().Name}" + (label == null ? "" : $" \"{Host.Text(label)}\"") + $" ({activity.RequestedOrientation})");
                Describe(activity.Window.DecorView, "", text);
                var items = BuildMenu(activity);
                if (items.Size() > 0)
                    text.AppendLine("menu: " + string.Join(", ", Enumerable.Range(0, items.Size()).Select(i => Host.ShortName(items.GetItem(i).ItemId) + " \"" + items.GetItem(i).TitleFormatted + "\"")));
            }
            foreach (var dialog in Host.Dialogs.OfType<AlertDialog>())
            {
                text.AppendLine($"dialog: \"{dialog.Title}\" \"{dialog.Message}\"" + string.Concat(dialog.Buttons.Select(b => " [" + b.Key + "]")));
                if (dialog.View != null)
                    Describe(dialog.View, "  ", text);
            }
            foreach (var popup in Host.Popups)
            {
                text.AppendLine("popup:");
                Describe(popup, "  ", text);
            }
            foreach (var showcase in Host.Showcases)
                text.AppendLine("showcase: " + showcase.ScreenText);
            lock (Host.Toasts)
            {
                foreach (var toast in Host.Toasts)
                    text.AppendLine("toast: " + toast);
                Host.Toasts.Clear();
            }
            if (Host.Request != null)
                text.AppendLine($"activity request: {Host.Request.Intent.Action} (answer with result OK|CANCELED [TEXT])");
            return text.ToString().TrimEnd();
        }

        static void Describe(View view, string indent, StringBuilder text)
        {
            if (view.Visibility != ViewStates.Visible || view.Alpha == 0f)
                return;
            var inner = indent;
            if (view.Id != 0 || view.ScreenText != null)
            {
                text.AppendLine($"{indent}{(view.Id != 0 ? Host.ShortName(view.Id) : "-")} {view.GetType().Name}{(view.ScreenText == null ? "" : ": " + view.ScreenText)}");
                inner = indent + "  ";
            }
            if (view is AdapterView list)
                for (int i = 0; i < list.Rows.Count; i++)
                {
                    text.AppendLine($"{inner}row {i}:");
                    Describe(list.Rows[i], inner + "  ", text);
                }
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    Describe(group.GetChildAt(i), inner, text);
        }
    }
}
