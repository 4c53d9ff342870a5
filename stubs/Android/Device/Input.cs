// Stand-in for the Android platform: the device's input and text screen — one API for the console
// and the tests. Views are named by their resource id name (NAME#N for the N-th of several).
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Hardware.Camera2;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace AndroidDevice
{
    public sealed partial class Device
    {
        public const string Commands =
            "tap ID | type ID TEXT | select ID ITEM | touch ID | swipe left|right|up|down ID [PX MS] | swipe-row N left|right | back | menu ID | home | " +
            "dialog positive|negative|neutral | allow | deny | cancel | ring | start ACTIVITY | wifi | mobile | offline | battery LEVEL [charging] | " +
            "free-space MB | camera legacy|limited|full | scene dim|bright | hd on|off | picture FILE | video FILE | wait [SECONDS] | screen | quit";

        /// <summary>Carries out one command, waits until the app is idle, and returns the screen (after a "! " line for a refusal).</summary>
        public string Run(string command)
        {
            var words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var busy = BusyWorkers();
            string message = null;
            switch (words.FirstOrDefault())
            {
                case null:
                case "screen":
                    break;
                case "quit":
                    Stop();
                    return "";
                case "wait":
                    if (words.Length > 1) Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                    break;
                default:
                    message = CrashError != null ? "the app has crashed" : OnUi(() => Execute(words, command.Trim()));
                    break;
            }
            WaitIdle(TimeSpan.FromSeconds(10), busy);
            return (message == null ? "" : "! " + message + "\n") + Screen;
        }

        /// <summary>The top activity, or null.</summary>
        public Activity Activity => OnUi(() => Top);

        /// <summary>A view of the top activity by id name, or null.</summary>
        public View FindView(string id) => OnUi(() => Top == null ? null : Find(id, false));

        public T View<T>(string id) where T : View => (T)FindView(id);

        /// <summary>The screen as text; toasts, notifications and opened URIs show once.</summary>
        public string Screen => OnUi(BuildScreen);

        /// <summary>Runs on the UI thread and waits; an exception there crashes the app.</summary>
        T OnUi<T>(Func<T> work)
        {
            if (MainLooper.IsCurrentThread || CrashError != null || _stopped) return work();
            var result = default(T);
            Exception refusal = null;
            var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { result = work(); }
                catch (InputException e) { refusal = e; }
                finally { done.Set(); }
            });
            while (!done.Wait(100))
                if (CrashError != null || _stopped) return default(T);
            if (refusal != null) ExceptionDispatchInfo.Capture(refusal).Throw();
            return result;
        }

        string Execute(string[] w, string line)
        {
            string Arg(int i) => w.Length > i ? w[i] : throw new InputException("usage: " + Commands);
            string Rest(int i) => string.Join(" ", line.Split(' ', i + 1, StringSplitOptions.RemoveEmptyEntries).Skip(i));
            try
            {
                switch (w[0])
                {
                    case "tap": return Tap(Find(Arg(1), true));
                    case "type":
                        var field = Find(Arg(1), true) as TextView ?? throw new InputException(w[1] + " takes no text");
                        if (!field.Enabled) return "ignored: " + w[1] + " is disabled";
                        field.Text = Rest(2);
                        return null;
                    case "select": return Select(Find(Arg(1), true) as Spinner ?? throw new InputException(w[1] + " is no spinner"), Rest(2));
                    case "touch":
                        var touched = Find(Arg(1), true);
                        var listener = touched.TouchListener;
                        listener?.OnTouch(touched, new MotionEvent(MotionEventActions.Down, 1, 1, 0));
                        // The touch listener gets the Down and Up events here even when the view
                        // is disabled. In Android, View.dispatchTouchEvent hands an event to an
                        // OnTouchListener only while the view is enabled.
                        if (listener?.OnTouch(touched, new MotionEvent(MotionEventActions.Up, 1, 1, 50)) != true && touched.Enabled && touched.Clickable)
                            touched.PerformClick();
                        return null;
                    case "swipe": return Swipe(Find(Arg(2), true), Arg(1), w.Length > 4 ? float.Parse(w[3], CultureInfo.InvariantCulture) : 400, w.Length > 4 ? long.Parse(w[4]) : 100);
                    case "swipe-row": return SwipeRow(int.Parse(Arg(1)), Arg(2));
                    case "back": return Back();
                    case "menu": return MenuCommand(Arg(1));
                    case "home":
                        Blocked();
                        if (Top?.ActionBar?.IsShowing != true || !Top.ActionBar.HomeAsUp) return "ignored: no Up arrow";
                        Top.OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home, "Up", null));
                        return null;
                    case "dialog": return DialogButton(Arg(1));
                    case "allow":
                    case "deny":
                    case "cancel":
                        if (_prompt == null) return "ignored: no permission prompt";
                        Answer(_prompt, w[0] == "cancel" ? null : w[0] == "allow");
                        return null;
                    case "ring":
                        foreach (var phone in CallListeners.ToList()) phone.OnCallStateChanged(CallState.Ringing, "5550100");
                        return null;
                    case "start":
                        var type = _app.GetTypes().FirstOrDefault(t => (t.Name == Arg(1) || t.FullName == w[1]) && typeof(Activity).IsAssignableFrom(t))
                            ?? throw new InputException("no activity " + w[1]);
                        Launch(new Intent(Application, type));
                        return null;
                    case "wifi": Network = DeviceNetwork.Wifi; return null;
                    case "mobile": Network = DeviceNetwork.Mobile; return null;
                    case "offline": Network = DeviceNetwork.Offline; return null;
                    case "battery":
                        BatteryLevel = int.Parse(Arg(1));
                        Charging = w.Length > 2 && w[2] == "charging";
                        return null;
                    case "free-space": FreeSpaceMb = long.Parse(Arg(1)); return null;
                    case "camera":
                        CameraLevel = Arg(1) == "full" ? InfoSupportedHardwareLevel.Full : w[1] == "limited" ? InfoSupportedHardwareLevel.Limited : InfoSupportedHardwareLevel.Legacy;
                        return null;
                    case "hd": Hd = Arg(1) == "on"; return null;
                    case "scene": DimScene = Arg(1) == "dim"; return null;
                    case "picture": PictureFile = System.IO.Path.GetFullPath(Rest(1)); return null;
                    case "video": VideoFile = System.IO.Path.GetFullPath(Rest(1)); return null;
                    default: return "unknown command; commands: " + Commands;
                }
            }
            catch (InputException e) { return e.Message; }
        }

        /// <summary>A dialog or the permission prompt covers the activity.</summary>
        void Blocked()
        {
            if (_prompt != null) throw new InputException("a permission prompt is in the way (allow or deny)");
            if (Dialogs.Any(d => d.Owner == Top)) throw new InputException("a dialog is in the way (dialog positive|negative|neutral)");
        }

        View Find(string spec, bool forInput)
        {
            var top = Top ?? throw new InputException("no activity is shown");
            if (forInput) Blocked();
            var parts = spec.Split('#');
            var id = Resources.IdOf(parts[0]);
            var index = parts.Length > 1 ? int.Parse(parts[1]) : 0;
            var view = Tree(top.Window.DecorView).Where(v => id != -1 && v.Id == id).ElementAtOrDefault(index);
            if (forInput && view == null) throw new InputException("no view " + spec + " on the screen");
            if (forInput && !Shown(view)) throw new InputException("ignored: " + spec + " is not shown");
            return view;
        }

        static bool Shown(View view)
        {
            for (; view != null; view = view.Parent)
                if (view.Visibility != ViewStates.Visible) return false;
            return true;
        }

        static string Tap(View view)
        {
            if (!view.Enabled) return "ignored: the view is disabled";
            if (!view.Clickable) return "ignored: the view is not clickable";
            view.PerformClick();
            return null;
        }

        /// <summary>Opens the spinner's list as a tap does, then picks the item by its text (or position).</summary>
        static string Select(Spinner spinner, string item)
        {
            if (!spinner.Enabled || !spinner.Clickable || !spinner.PerformClick()) return "ignored: the spinner did not open its list";
            var items = ItemTexts(spinner.Adapter);
            var position = Array.IndexOf(items, item);
            if (position < 0 && int.TryParse(item, out var number) && number >= 0 && number < items.Length) position = number;
            if (position < 0) return "no item \"" + item + "\" in the list: " + string.Join(" | ", items);
            spinner.SetSelection(position);
            return null;
        }

        static string[] ItemTexts(ISpinnerAdapter adapter) =>
            Enumerable.Range(0, Math.Max(0, adapter.Count)).Select(i => adapter.GetItem(i)?.ToString()).ToArray();

        /// <summary>A fling (400 px in 100 ms unless given) through the view's touch listener.</summary>
        static string Swipe(View view, string direction, float distance, long millis)
        {
            var listener = view.TouchListener ?? throw new InputException("the view has no touch listener");
            float x = Math.Max(view.Width, 1) / 2f, y = Math.Max(view.Height, 1) / 2f, dx = 0, dy = 0;
            switch (direction)
            {
                case "left": dx = -distance; break;
                case "right": dx = distance; break;
                case "up": dy = -distance; break;
                case "down": dy = distance; break;
                default: throw new InputException("swipe left|right|up|down ID [PX MS]");
            }
            // The listener is called here without checking whether the view is enabled. Android
            // passes touch events to an OnTouchListener only on an enabled view.
            listener.OnTouch(view, new MotionEvent(MotionEventActions.Down, x, y, 0));
            listener.OnTouch(view, new MotionEvent(MotionEventActions.Move, x + dx / 2, y + dy / 2, millis / 2));
            listener.OnTouch(view, new MotionEvent(MotionEventActions.Up, x + dx, y + dy, millis));
            return null;
        }

        /// <summary>Swipes a list row away when its ItemTouchHelper callback allows that direction.</summary>
        string SwipeRow(int row, string direction)
        {
            Blocked();
            var list = Tree(Top.Window.DecorView).OfType<RecyclerView>().FirstOrDefault(r => r.TouchHelper != null)
                ?? throw new InputException("no list with swipeable rows");
            if (row < 0 || row >= list.Rows.Count) throw new InputException("no row " + row);
            var callback = list.TouchHelper.ItemTouchCallback;
            var holder = list.Rows[row];
            var swipe = callback.GetMovementFlags(list, holder) >> 8 & 0xFF;
            int absolute = direction == "left" ? ItemTouchHelper.Left : ItemTouchHelper.Right, relative = direction == "left" ? ItemTouchHelper.Start : ItemTouchHelper.End;
            if (!callback.IsItemViewSwipeEnabled || (swipe & (absolute | relative)) == 0) return "ignored: the row does not swipe " + direction;
            callback.OnSwiped(holder, (swipe & relative) != 0 ? relative : absolute);
            return null;
        }

        string Back()
        {
            if (_prompt != null)
            {
                Answer(_prompt, false);
                return null;
            }
            var dialog = Dialogs.LastOrDefault(d => d.Owner == Top);
            if (dialog != null)
            {
                if (!dialog.Cancelable) return "ignored: the dialog is not cancelable";
                DismissDialog(dialog);
                return null;
            }
            if (Top == null) return "ignored: no activity is shown";
            Top.OnBackPressed();
            return null;
        }

        /// <summary>Taps a button in an action view of the menu, or the item itself.</summary>
        string MenuCommand(string id)
        {
            Blocked();
            var top = Top;
            if (top?.ActionBar?.IsShowing != true || top.Menu == null) return "ignored: no action bar menu";
            var viewId = Resources.IdOf(id);
            foreach (var item in top.Menu.Items)
            {
                var button = item.ActionView == null ? null : Tree(item.ActionView).FirstOrDefault(v => v.Id == viewId && viewId != -1);
                if (button != null) return Tap(button);
                if (item.ItemId != viewId) continue;
                if (item.ActionView == null)
                {
                    top.OnOptionsItemSelected(item);
                    return null;
                }
                var buttons = Tree(item.ActionView).Where(v => v.Clickable && v.Id != -1).ToList();
                if (buttons.Count == 1) return Tap(buttons[0]);
                return "name one of the item's buttons: " + string.Join(", ", buttons.Select(b => Resources.Name(b.Id)));
            }
            return "no menu item or button " + id;
        }

        static readonly string[] ButtonNames = { "positive", "negative", "neutral" };

        string DialogButton(string which)
        {
            var dialog = Dialogs.LastOrDefault(d => d.Owner == Top) ?? throw new InputException("no dialog is shown");
            var index = Array.IndexOf(ButtonNames, which);
            if (index < 0 || dialog.Buttons[index] == null) return "the dialog has no " + which + " button";
            dialog.Handlers[index]?.Invoke(dialog, new DialogClickEventArgs());
            DismissDialog(dialog);
            return null;
        }

        string BuildScreen()
        {
            var s = new StringBuilder();
            if (CrashError != null) s.AppendLine("CRASH " + CrashError.GetType().FullName + ": " + CrashError.Message);
            var top = CrashError == null ? Top : null;
            if (top == null) s.AppendLine("(no activity)");
            else
            {
                s.AppendLine("== " + top.GetType().Name + " ==");
                if (top.ActionBar?.IsShowing == true && (top.ActionBar.HomeAsUp || top.Menu?.Items.Count > 0))
                    s.AppendLine("  action bar" + (top.ActionBar.HomeAsUp ? " [up]" : "") + (top.Menu == null ? "" : string.Concat(top.Menu.Items.Select(Item))));
                Describe(top.Window.DecorView, "  ", false, s);
                foreach (var dialog in Dialogs.Where(d => d.Owner == top))
                    s.AppendLine("dialog " + Quote(dialog.Title) + ": " + Quote(dialog.Message) + (dialog.Cancelable ? "" : " [not cancelable]") + "  "
                        + string.Join(" | ", ButtonNames.Select((b, i) => dialog.Buttons[i] == null ? null : b + " " + Quote(dialog.Buttons[i])).Where(b => b != null)));
                if (_prompt != null) s.AppendLine("permission prompt: " + string.Join(", ", _prompt.Asked) + " (allow / deny / cancel)");
            }
            lock (_toasts)
            {
                foreach (var toast in _toasts) s.AppendLine("toast " + Quote(toast));
                _toasts.Clear();
            }
            lock (_notified)
            {
                foreach (var n in _notified) s.AppendLine("notification " + n.Key + " " + Quote(n.Value.Title) + ": " + Quote(n.Value.Text));
                _notified.Clear();
            }
            lock (_opened)
            {
                foreach (var uri in _opened) s.AppendLine("opened " + uri);
                _opened.Clear();
            }
            return s.ToString();
        }

        string Item(MenuItem item)
        {
            var name = Resources.Name(item.ItemId);
            if (item.ActionView == null) return "  menu " + name + " " + Quote(item.Title);
            return "  menu " + name + " [" + string.Join(", ", Tree(item.ActionView).Where(v => v.Id != -1).Select(v => Resources.Name(v.Id) + (v is TextView t ? " " + Quote(t.Text) : ""))) + "]";
        }

        /// <summary>One line for each view that has an id: name, type, what it shows, marks.</summary>
        void Describe(View view, string indent, bool hidden, StringBuilder s)
        {
            hidden |= view.Visibility != ViewStates.Visible;
            var name = view.Id != -1 ? Resources.Name(view.Id) : null;
            if (name != null)
            {
                var line = new StringBuilder(indent + name + "  " + view.GetType().Name);
                switch (view)
                {
                    case Spinner spinner when spinner.Adapter != null:
                        var adapter = spinner.Adapter;
                        if (spinner.SelectedItemPosition >= 0 && adapter.GetView(spinner.SelectedItemPosition, null, spinner) is TextView shown)
                            line.Append(shown.Text == "" && shown.Hint != null ? "  shows hint " + Quote(shown.Hint) : "  shows " + Quote(shown.Text));
                        line.Append("  items " + string.Join(" | ", ItemTexts(adapter).Select(Quote)));
                        break;
                    case TextView text:
                        line.Append("  " + Quote(text.Text) + (text.Text == "" && text.Hint != null ? " hint " + Quote(text.Hint) : ""));
                        break;
                    case ImageView image when image.Bitmap != null:
                        line.Append("  image " + Quote(System.IO.Path.GetFileName(image.Bitmap.Path)));
                        break;
                    case ProgressBar progress:
                        line.Append("  progress " + progress.Progress);
                        break;
                    case TextureView texture:
                        line.Append(texture.IsAvailable ? "  available " + texture.Width + "x" + texture.Height : "  unavailable");
                        if (texture.SurfaceTexture?.BufferWidth > 0) line.Append("  preview " + texture.SurfaceTexture.BufferWidth + "x" + texture.SurfaceTexture.BufferHeight);
                        break;
                    case RecyclerView list:
                        line.Append("  " + list.Rows.Count + " rows");
                        break;
                }
                if (hidden) line.Append(" [hidden]");
                if (!view.Enabled) line.Append(" [disabled]");
                if (!view.Clickable && (view.HasClick || view is Button || view is ImageButton)) line.Append(" [unclickable]");
                s.AppendLine(line.ToString());
                indent += "  ";
            }
            if (view is RecyclerView rows)
            {
                for (var i = 0; i < rows.Rows.Count; i++)
                {
                    s.AppendLine(indent + "row " + i + ":");
                    Describe(rows.Rows[i].ItemView, indent + "  ", hidden, s);
                }
            }
            else if (view is ViewGroup group)
                foreach (var child in group.Children.ToList()) Describe(child, indent, hidden, s);
        }

        static string Quote(string text) => text == null ? "-" : "\"" + text.Replace("\n", "\\n") + "\"";

        sealed class InputException : Exception
        {
            public InputException(string message) : base(message) { }
        }
    }
}
