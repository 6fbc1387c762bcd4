// The start (stand-in for the Android device): creates the app's [Application] class, starts a launcher
// activity by class name and then takes the commands listed in ../../README.md from standard input, running
// what the app posted to its main loop between commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    public static class Program
    {
        static readonly ActivityThread device = ActivityThread.Current;

        // The process ends with the start's exit code whatever threads the app left running, as the system ends an
        // app's process on a device.
        public static int Main(string[] args) { Environment.Exit(Start(args)); return 0; }

        static int Start(string[] args)
        {
            Looper.PrepareMainLooper();
            string launcher = args.Length > 0 ? args[0] : "DrareTo.MainActivity";
            var app = typeof(StringTable).Assembly;
            var types = app.GetTypes();
            var type = app.GetType(launcher) ?? types.FirstOrDefault(t => t.Name == launcher);
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                Console.Error.WriteLine($"launcher '{launcher}' is not in the build yet");
                return 1;
            }
            try
            {
                // Each generation has its own [Application], as its own manifest would name it: MainApplication for
                // generation B's launcher (on PresenterActivity), ApplicationHost for generation A's.
                string appName = types.Any(t => t.Name == "PresenterActivity" && t.IsAssignableFrom(type)) ? "MainApplication" : "ApplicationHost";
                var appTypes = types.Where(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null).ToArray();
                var appType = appTypes.FirstOrDefault(t => t.Name == appName) ?? appTypes.FirstOrDefault();
                var application = appType == null ? new Application() : (Application)Create(appType);
                device.Bind(application);
                application.StartActivity(new Intent(application, type).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
                RunLoop();
                string line;
                while (device.Top != null && (line = ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    if (line == "quit") break;
                    try { Run(line); }
                    catch (HostError e) { Console.WriteLine("? " + e.Message); }
                    RunLoop();
                }
                if (device.Top == null) Console.WriteLine("[device] the app has no activity left");
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[device] the app stopped: {e}");
                return 1;
            }
        }

        // The app's Application: made with its (IntPtr, JniHandleOwnership) constructor if it has no other.
        static object Create(Type type) =>
            type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null);

        // The next command; the main loop keeps running what the app posts while the user has not typed it.
        static readonly System.Collections.Concurrent.BlockingCollection<string> input = StartReader();

        static System.Collections.Concurrent.BlockingCollection<string> StartReader()
        {
            var lines = new System.Collections.Concurrent.BlockingCollection<string>();
            new System.Threading.Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            return lines;
        }

        static string ReadLine()
        {
            string line;
            while (!input.TryTake(out line, 0))
            {
                if (input.IsCompleted) return null;
                Looper.MainLooper.WaitForPost(50);
                RunLoop();
                if (device.Top == null) return null;
            }
            return line;
        }

        static void RunLoop()
        {
            while (Looper.MainLooper.RunPending() > 0) { }
        }

        static void Run(string line)
        {
            var parts = line.Split(' ', 2);
            string command = parts[0], rest = parts.Length > 1 ? parts[1].Trim() : "";
            var top = device.Top;
            switch (command)
            {
                case "screen":
                    Screen(top);
                    break;
                case "tap":
                case "long":
                    Tap(Find(rest), command == "long");
                    break;
                case "type":
                {
                    var args = rest.Split(' ', 2);
                    var view = Find(args[0]);
                    string text = args.Length > 1 ? args[1] : "";
                    if (view is SeekBar seek) seek.DragTo(int.Parse(text));
                    else if (view is Google.Android.Material.Slider.Slider slider) slider.DragTo(float.Parse(text, System.Globalization.CultureInfo.InvariantCulture));
                    else if (view is SearchView search) search.SetQuery(text, false);
                    else if (view is TextView edit) edit.Text = text;
                    else throw new HostError($"'{args[0]}' takes no text");
                    break;
                }
                case "pick":
                {
                    var args = rest.Split(' ');
                    if (args.Length != 2 || !int.TryParse(args[1], out int row)) throw new HostError("pick <list id> <row>");
                    if (!(Find(args[0]) is AdapterView list)) throw new HostError($"'{args[0]}' is not a list");
                    Pick(list, row, false);
                    break;
                }
                case "menu" when device.ActionMode is ActionMode mode:
                {
                    var item = Items(mode.Menu).FirstOrDefault(i => IdName(i.ItemId) == rest || Matches(i.TitleFormatted, rest)) ?? throw new HostError($"no action '{rest}'");
                    mode.Select(item);
                    break;
                }
                case "menu":
                {
                    if (rest == "home" && device.HomeItem(top) != null) { device.SelectHome(top); break; }
                    var item = MenuItems(top).FirstOrDefault(i => IdName(i.ItemId) == rest || i.TitleFormatted == rest)
                          ?? MenuItems(top).FirstOrDefault(i => string.Equals(i.TitleFormatted, rest, StringComparison.OrdinalIgnoreCase))
                          ?? throw new HostError($"no menu item '{rest}'");
                    if (!item.IsEnabled) throw new HostError($"menu item '{rest}' is disabled");
                    top.OnOptionsItemSelected(item);
                    break;
                }
                case "button":
                {
                    var dialog = device.TopDialog ?? throw new HostError("no dialog is open");
                    var button = Views(dialog.Window.DecorView).OfType<Button>().FirstOrDefault(b => Matches(b.Text, rest)) ?? throw new HostError($"the dialog has no button '{rest}'");
                    button.PerformClick();
                    break;
                }
                case "back":
                    if (device.ActionMode is ActionMode open) open.Finish();
                    else if (device.TopDialog is Dialog dialog) { if (dialog.Cancelable) dialog.Cancel(); }
                    else top.OnBackPressed();
                    break;
                case "open":
                {
                    var path = System.IO.Path.GetFullPath(rest);
                    try { device.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(new Uri(path).AbsoluteUri)), null, -1); }
                    catch (ActivityNotFoundException) { throw new HostError("no activity of the app opens files"); }
                    break;
                }
                case "wait":
                {
                    var clock = System.Diagnostics.Stopwatch.StartNew();
                    int ms = int.Parse(rest);
                    for (long left = ms; left > 0; left = ms - clock.ElapsedMilliseconds)
                    {
                        Looper.MainLooper.WaitForPost((int)left);
                        RunLoop();
                    }
                    break;
                }
                default:
                    throw new HostError($"unknown command '{command}'");
            }
        }

        sealed class HostError : Exception
        {
            public HostError(string message) : base(message) { }
        }

        static IEnumerable<IMenuItem> MenuItems(Activity activity) => Items(device.OptionsMenu(activity));

        static IEnumerable<IMenuItem> Items(IMenu menu)
        {
            for (int i = 0; i < menu.Size(); i++)
                if (menu.GetItem(i).IsVisible) yield return menu.GetItem(i);
        }

        // The views on screen: those of an open dialog first, then the top activity's.
        static IEnumerable<View> Views(View root)
        {
            if (root.Visibility != ViewStates.Visible) yield break;
            yield return root;
            if (root is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var v in Views(group.GetChildAt(i))) yield return v;
        }

        static IEnumerable<View> OnScreen() =>
            device.TopDialog is Dialog dialog ? Views(dialog.Window.DecorView) : Views(device.Top.Window.DecorView);

        static bool Matches(string text, string wanted) => text != null && string.Equals(text.Trim(), wanted, StringComparison.OrdinalIgnoreCase);

        // A view by its id name, else by its text, else by its class (a dialog's field with no id).
        static View Find(string key)
        {
            var views = OnScreen().ToList();
            return views.FirstOrDefault(v => v.Id > 0 && IdName(v.Id) == key)
                ?? views.OfType<TextView>().FirstOrDefault(v => v.Text == key)
                ?? views.OfType<TextView>().FirstOrDefault(v => Matches(v.Text, key))
                ?? views.FirstOrDefault(v => v.GetType().Name == key)
                ?? throw new HostError($"nothing on screen is '{key}'");
        }

        // A tap goes to the view, else to the nearest clickable view around it, else to the list row it is in.
        static void Tap(View view, bool longPress)
        {
            if (!view.Enabled) throw new HostError($"'{Describe(view)}' is disabled");
            for (View v = view; v != null; v = v.Parent as View)
            {
                if (v.Parent is AdapterView list && !(longPress ? v.LongClickable : v.Clickable))
                {
                    Pick(list, list is ViewGroup g ? g.IndexOfChild(v) : 0, longPress);
                    return;
                }
                if (longPress ? v.PerformLongClick() : v.PerformClick()) return;
                if (!longPress && v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, 1, 1)) | v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 1, 1))) return;
            }
            throw new HostError($"'{Describe(view)}' does not take a {(longPress ? "long press" : "tap")}");
        }

        static void Pick(AdapterView list, int row, bool longPress)
        {
            if (row < 0 || row >= list.ChildCount) throw new HostError($"the list has no row {row}");
            var view = list.GetChildAt(row);
            int headers = list is ListView l ? l.HeaderViewsCount : 0;
            long id = row - headers >= 0 && row - headers < list.Count ? list.RawAdapter.GetItemId(row - headers) : -1;
            if (longPress) list.PerformItemLongClick(view, row, id);
            else list.PerformItemClick(view, row, id);
        }

        static string IdName(int id)
        {
            try { return device.Application.Resources.GetResourceEntryName(id); }
            catch (Android.Content.Res.Resources.NotFoundException) { return id.ToString(); }
        }

        static string Describe(View v)
        {
            var s = (v.Id > 0 ? IdName(v.Id) + " " : "") + v.GetType().Name;
            switch (v)
            {
                case CompoundButton c: s += $" \"{c.Text}\" [{(c.Checked ? "x" : " ")}]"; break;
                case CheckedTextView c: s += $" \"{c.Text}\" [{(c.Checked ? "x" : " ")}]"; break;
                case EditText e: s += $" \"{e.Text}\"" + (string.IsNullOrEmpty(e.Hint) ? "" : $" (hint \"{e.Hint}\")"); break;
                case TextView t: s += $" \"{t.Text}\""; break;
                case ProgressBar p: s += p.Indeterminate ? " (busy)" : $" {p.Progress}/{p.Max}"; break;
                case SearchView q: s += $" \"{q.Query}\""; break;
                case Google.Android.Material.Slider.Slider slider: s += $" {slider.Value}"; break;
                case Toolbar bar: s += $" \"{bar.Title}\""; break;
                case AndroidX.AppCompat.Widget.Toolbar bar: s += $" \"{bar.Title}\""; break;
                case Android.Webkit.WebView w: s += $" {w.Url}"; break;
            }
            if (v is AdapterView a) s += $" ({a.Count} rows)";
            if (!v.Enabled) s += " [disabled]";
            if (v.Activated) s += " [activated]";
            return s;
        }

        static string Describe(IMenuItem i) => $"{IdName(i.ItemId)} \"{i.TitleFormatted}\"{(i.IsEnabled ? "" : " [disabled]")}";

        static void Print(View root, int depth, string prefix = "")
        {
            if (root.Visibility != ViewStates.Visible) return;
            Console.WriteLine(new string(' ', depth * 2) + prefix + Describe(root));
            if (root is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    Print(group.GetChildAt(i), depth + 1, root is AdapterView ? $"#{i} " : "");
        }

        static void PrintContent(Window window)
        {
            var content = (ViewGroup)window.DecorView;
            for (int i = 0; i < content.ChildCount; i++) Print(content.GetChildAt(i), 0);
        }

        static void Screen(Activity top)
        {
            Console.WriteLine($"== {top.GetType().FullName} \"{top.Title}\"" + (top.ActionBar.Subtitle is string sub ? $" \"{sub}\"" : ""));
            PrintContent(top.Window);
            if (device.TopDialog is Dialog dialog)
            {
                Console.WriteLine($"-- dialog \"{dialog.Title}\"");
                PrintContent(dialog.Window);
            }
            if (device.ActionMode is ActionMode mode)
                Console.WriteLine($"-- action mode \"{mode.Title}\": " + string.Join(", ", Items(mode.Menu).Select(Describe)));
            var items = MenuItems(top).Select(Describe).ToList();
            if (device.HomeItem(top) != null) items.Insert(0, "home");
            if (items.Count > 0) Console.WriteLine("-- menu: " + string.Join(", ", items));
        }
    }
}
