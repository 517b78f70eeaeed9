// Stands in for the phone: its data folder, its main thread, its screen and the user's finger.
// Starts the app as Android does (see Phone.cs), prints the current page after every step and takes
// typed commands from standard input (see Help below).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace TradeCensus.Device
{
    static class Program
    {
        const string Help =
@"commands: tap <text> | type <field> <text> | select <n> | back | menu | answer <button or text>
          maptap <lat> <lon> | location <lat> <lon> | location off | wait [seconds] | restart | quit";

        static Phone _phone;
        static readonly Dialogs _dialogs = new Dialogs();
        static readonly BlockingCollection<string> _input = new BlockingCollection<string>();
        static readonly List<Page> _appeared = new List<Page>();
        static string _deviceDir;
        static long _notificationsRead;
        static string _printed;
        static Screen _screen;
        static Application _watched;
        static readonly bool _piped = Console.IsInputRedirected;

        static int Main(string[] args)
        {
            _deviceDir = Path.GetFullPath(Environment.GetEnvironmentVariable("TRADECENSUS_DEVICE_DIR") ?? "device");
            Environment.SetEnvironmentVariable("TRADECENSUS_DEVICE_DIR", _deviceDir);
            foreach (var folder in new[] { "files", "prefs", "Download", "camera", "outbox" })
                Directory.CreateDirectory(Path.Combine(_deviceDir, folder));
            var notifications = new FileInfo(Path.Combine(_deviceDir, "notifications.log"));
            // Notifications already in the log when the device starts are skipped; only lines
            // appended after this offset are printed later.
            _notificationsRead = notifications.Exists ? notifications.Length : 0;

            var looper = Looper.Prepare();
            looper.Crashed = Failed;
            _dialogs.Subscribe();
            _phone = new Phone();

            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    _input.Add(line);
                _input.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            Console.WriteLine($"device folder: {_deviceDir}");
            Console.WriteLine(Help);
            Step(() => _phone.Start());

            while (true)
            {
                var line = Next(looper);
                if (line == null)
                    break;
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                if (_piped)
                    Console.WriteLine($"> {line}");
                if (line == "quit")
                    break;
                Step(() => Run(line, looper));
            }
            Step(() => _phone.Stop());
            return 0;
        }

        /// <summary>Waits for the next command while the main thread keeps running; reprints the screen when it changes.</summary>
        static string Next(Looper looper)
        {
            var quiet = 0;
            while (true)
            {
                if (_input.TryTake(out var line))
                    return line;
                if (_input.IsCompleted)
                    return null;
                if (looper.RunOne(50))
                    quiet = 0;
                else if (++quiet == 8)
                    Print(false);
            }
        }

        static void Step(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Failed(ex);
            }
            // After each command the main thread runs until 400 ms pass with no callback, or 15 s
            // in all, before the screen is printed; callbacks that come later run in Next.
            Looper.Main.RunUntilQuiet(400, 15000);
            Print(true);
        }

        /// <summary>What Android would end the app with, shown on the console instead.</summary>
        static void Failed(Exception ex) => Console.WriteLine($"! the app failed: {ex.GetType().Name}: {ex.Message}{Environment.NewLine}{ex.StackTrace}");

        /// <summary>Reads the screen, lets the pages that came into view appear, and prints it.</summary>
        static void Print(bool always)
        {
            try
            {
                PrintScreen(always);
            }
            catch (Exception ex)
            {
                Failed(ex);
            }
        }

        static void PrintScreen(bool always)
        {
            var screen = Read();
            var lines = new List<string>(screen.Lines);
            _dialogs.Show(lines);
            var text = string.Join(Environment.NewLine, lines);
            var news = Notifications();
            if (always || text != _printed || news.Count > 0)
            {
                Console.WriteLine();
                Console.WriteLine(text);
                foreach (var n in news)
                    Console.WriteLine($"notification: {n}");
                _printed = text;
            }
        }

        static Screen Read()
        {
            var screen = Screen.Read(_phone.Running ? Application.Current : null, _phone);
            // As Android's page renderers do when a page comes into view or leaves it.
            foreach (var gone in _appeared.Where(p => !screen.Pages.Contains(p)).Reverse().ToList())
            {
                _appeared.Remove(gone);
                gone.SendDisappearing();
            }
            var shown = screen.Pages.Where(p => !_appeared.Contains(p)).ToList();
            foreach (var page in shown)
            {
                page.IsPlatformEnabled = true;
                _appeared.Add(page);
            }
            foreach (var page in shown)
                page.SendAppearing();
            if (shown.Count > 0)
            {
                Looper.Main.RunUntilQuiet(200, 5000);
                screen = Screen.Read(_phone.Running ? Application.Current : null, _phone);
            }
            _screen = screen;
            // A page replaced within one step (the synchronization page) is shown as it was before it leaves.
            if (Application.Current != null && Application.Current != _watched)
            {
                _watched = Application.Current;
                _watched.PropertyChanging += (s, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage) && ((Application)s).MainPage != null)
                        Print(false);
                };
            }
            return screen;
        }

        /// <summary>Forgets the pages on screen, as when the app's window is destroyed.</summary>
        public static void ClearScreen()
        {
            foreach (var page in Enumerable.Reverse(_appeared).ToList())
                page.SendDisappearing();
            _appeared.Clear();
            _dialogs.Clear();
        }

        static List<string> Notifications()
        {
            var file = new FileInfo(Path.Combine(_deviceDir, "notifications.log"));
            var lines = new List<string>();
            if (!file.Exists || file.Length <= _notificationsRead)
                return lines;
            using (var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(_notificationsRead, SeekOrigin.Begin);
                var reader = new StreamReader(stream);
                string line;
                while ((line = reader.ReadLine()) != null)
                    lines.Add(line);
                _notificationsRead = stream.Length;
            }
            return lines;
        }

        static void Run(string line, Looper looper)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string error;
            switch (verb)
            {
                case "tap":
                case "type":
                case "select":
                case "answer":
                case "maptap":
                    // What is to be touched may still be on its way (a page loading, a dialog coming):
                    // wait for it a while, as a user would.
                    var wait = System.Diagnostics.Stopwatch.StartNew();
                    // A piped command waits up to 30 s for its target and a typed one 2 s, with
                    // the main thread running between tries.
                    while ((error = Touch(verb, rest)) != null && wait.ElapsedMilliseconds < (_piped ? 30000 : 2000))
                        looper.RunUntilQuiet(250, 1000);
                    break;
                case "back":
                    error = Back();
                    break;
                case "menu":
                    Read();
                    if (_dialogs.Open)
                        error = "a dialog is open; answer it first";
                    else if (_screen.Flyout == null)
                        error = "this page has no menu";
                    else
                    {
                        _screen.Flyout.IsPresented = !_screen.Flyout.IsPresented;
                        error = null;
                    }
                    break;
                case "location":
                    error = Location(rest);
                    break;
                case "wait":
                    // Lets the app work on for a while (for commands piped in).
                    var seconds = double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var s) ? s : 3;
                    var until = DateTime.UtcNow.AddSeconds(seconds);
                    // Only the main thread's queue runs here, and no screen is printed until the
                    // wait ends, unlike the idle reprint in Next.
                    while (DateTime.UtcNow < until)
                        looper.RunOne(50);
                    error = null;
                    break;
                case "restart":
                    _phone.Restart();
                    error = null;
                    break;
                default:
                    error = "unknown command; " + Help;
                    break;
            }
            if (error != null)
                Console.WriteLine($"? {error}");
        }

        /// <returns>null when done, else why not.</returns>
        static string Touch(string verb, string rest)
        {
            Read();
            if (verb == "answer")
                return _dialogs.Answer(rest);
            if (_dialogs.Open)
                return "a dialog is open; answer it first";
            switch (verb)
            {
                case "tap":
                    var target = Screen.Find(_screen.Taps, t => new[] { t.Name }, rest);
                    if (target == null)
                        return $"nothing to tap named '{rest}'";
                    target.Act();
                    return null;
                case "type":
                    Field field = null;
                    string text = null;
                    foreach (var f in _screen.Fields)
                        foreach (var name in f.Names.OrderByDescending(n => n.Length))
                            if (rest.StartsWith(name + " ", StringComparison.OrdinalIgnoreCase) && (text == null || rest.Length - name.Length - 1 < text.Length))
                            {
                                field = f;
                                text = rest.Substring(name.Length + 1);
                            }
                    if (field == null && rest.Contains(' '))
                    {
                        var word = rest.Substring(0, rest.IndexOf(' '));
                        field = Screen.Find(_screen.Fields, f => f.Names, word);
                        text = rest.Substring(word.Length + 1);
                    }
                    if (field == null)
                        return $"no field named like '{rest}'";
                    field.Type(text);
                    return null;
                case "select":
                    if (!int.TryParse(rest, out var n) || n < 1 || n > _screen.Items.Count)
                        return $"no item {rest} (the screen has {_screen.Items.Count})";
                    _screen.Items[n - 1]();
                    return null;
                case "maptap":
                    var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                        || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                        return "maptap <latitude> <longitude>";
                    return _phone.MapTap(lat, lon);
            }
            return null;
        }

        /// <summary>The back key: cancels the dialog or closes the menu, else the activity passes it to the pages.</summary>
        static string Back()
        {
            Read();
            if (_dialogs.Open)
            {
                _dialogs.Cancel();
                return null;
            }
            if (_screen.Flyout != null && _screen.Flyout.IsPresented)
            {
                _screen.Flyout.IsPresented = false;
                return null;
            }
            return _phone.Back();
        }

        static string Location(string rest)
        {
            var file = Path.Combine(_deviceDir, "location.txt");
            if (rest == "off")
            {
                // The location reaches the app only through location.txt in the device folder: an
                // empty file means off, otherwise it holds the latitude and longitude separated by
                // a space, written in the invariant culture.
                File.WriteAllText(file, "");
                Console.WriteLine("location: off");
                return null;
            }
            var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                return "location <latitude> <longitude> | location off";
            File.WriteAllText(file, string.Format(CultureInfo.InvariantCulture, "{0} {1}", lat, lon));
            Console.WriteLine($"location: {File.ReadAllText(file)}");
            return null;
        }
    }
}
