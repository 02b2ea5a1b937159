// Stands in for the Android system around a Xamarin.Forms application: the activity's window, the
// main looper and the person using the screen. It runs the main loop (work posted with
// BeginInvokeOnMainThread or awaited on the main thread, timers), shows the current page on the
// console (ConsoleScreen) whenever the page or an alert changes, and takes these commands:
//   tap TEXT           button, toolbar item, tab or list row whose text matches; runs its command
//   type FIELD TEXT    entry or picker by placeholder, caption, automation id or x:Name
//   toggle TEXT        switch or check box by its caption (the label before it, else the label
//                      after it on its row) or automation id
//   answer BUTTON      answers the alert or action sheet on top
//   back               the back button
//   show               prints the page again
//   quit               ends the loop (the work and timers still waiting are dropped)
// A host program calls RunMainLoop; a test may call Execute, RunUntilIdle and Render itself, and
// SkipToNextTimer to have the timers fire without waiting out their time (a run keeps real time).
// Whichever thread calls them is the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class ConsoleHost
    {
        public const string Help = "commands: tap TEXT | type FIELD TEXT | toggle TEXT | answer BUTTON | back | show | quit";

        static readonly object subscriber = new object();
        static readonly List<object> alerts = new List<object>();
        static readonly TimeSpan quiet = TimeSpan.FromMilliseconds(150);
        static Xamarin.Forms.Application application;
        static List<Page> shownChain = new List<Page>();
        static object shownAlert;
        static bool subscribed;
        static volatile bool quitRequested;

        /// <summary>Where the application and the stand-in print; Console.Out by default.</summary>
        public static TextWriter Out
        {
            get { return MainLoop.Out; }
            set { MainLoop.Out = value; }
        }

        /// <summary>The application LoadApplication gave.</summary>
        public static Xamarin.Forms.Application Application
        {
            get { return application; }
        }

        /// <summary>The text of the current page and of the alert on top of it.</summary>
        public static string Render()
        {
            return Screen().Text;
        }

        /// <summary>
        /// Shows the application and runs the loop with commands read from input (one a line,
        /// read on a background thread), until quit, the end of input or QuitApplication.
        /// </summary>
        public static void RunMainLoop(TextReader input, TextWriter output)
        {
            Out = output;
            MainLoop.Adopt();
            quitRequested = false;
            bool echo = input != Console.In || Console.IsInputRedirected;
            ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            bool ended = false;
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    lines.Enqueue(line);
                    MainLoop.Wake();
                }
                Volatile.Write(ref ended, true);
                MainLoop.Wake();
            });
            reader.IsBackground = true;
            reader.Name = "console input";

            MainLoop.Print(Help);
            RunUntilIdle();
            reader.Start();
            while (!quitRequested)
            {
                MainLoop.RunPending();
                Refresh();
                if (lines.TryDequeue(out string command))
                {
                    if (echo)
                    {
                        MainLoop.Print("> " + command);
                    }
                    if (!Execute(command))
                    {
                        break;
                    }
                    continue;
                }
                if (Volatile.Read(ref ended) && lines.IsEmpty)
                {
                    break;
                }
                MainLoop.WaitForWork(TimeSpan.FromMilliseconds(250));
            }
        }

        /// <summary>
        /// Runs one command, then the work it caused until the loop is idle, and prints the page
        /// when it changed. False when the command ends the loop.
        /// </summary>
        public static bool Execute(string command)
        {
            MainLoop.Adopt();
            MainLoop.RunPending();
            Refresh();
            command = (command ?? "").Trim();
            if (command.Length == 0)
            {
                return true;
            }
            int space = command.IndexOf(' ');
            string verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            string refusal;
            switch (verb)
            {
                case "quit":
                    quitRequested = true;
                    MainLoop.Clear();
                    return false;
                case "show":
                    PrintScreen();
                    return true;
                case "tap":
                    refusal = Tap(rest);
                    break;
                case "type":
                    refusal = Type(rest);
                    break;
                case "toggle":
                    refusal = Act(ControlKind.Toggle, rest);
                    break;
                case "answer":
                    refusal = Answer(rest);
                    break;
                case "back":
                    refusal = Back();
                    break;
                default:
                    refusal = Help;
                    break;
            }
            if (refusal != null)
            {
                MainLoop.Print("(" + refusal + ")");
                return true;
            }
            if (!RunUntilIdle())
            {
                PrintScreen();
            }
            return !quitRequested;
        }

        /// <summary>
        /// Runs the main loop until nothing has happened for a moment, or maxMilliseconds have
        /// passed; prints the page when the page or the alert changed. True when it printed.
        /// </summary>
        public static bool RunUntilIdle(int maxMilliseconds = 2000)
        {
            return RunUntilQuiet(maxMilliseconds, quiet);
        }

        /// <summary>
        /// For tests only: runs the loop until nothing has happened on it for quietMilliseconds
        /// (long enough for a device's reply over its socket to come in), then moves the loop's
        /// clock on to the next timer, as if its time had passed, so the next run of the loop
        /// fires it. False when no timer is waiting (or the loop never went quiet within
        /// maxMilliseconds); then nothing is skipped.
        /// </summary>
        public static bool SkipToNextTimer(int quietMilliseconds = 400, int maxMilliseconds = 5000)
        {
            Stopwatch clock = Stopwatch.StartNew();
            RunUntilQuiet(maxMilliseconds, TimeSpan.FromMilliseconds(quietMilliseconds));
            return clock.ElapsedMilliseconds < maxMilliseconds && !quitRequested && MainLoop.SkipToNextTimer();
        }

        static bool RunUntilQuiet(int maxMilliseconds, TimeSpan quietFor)
        {
            MainLoop.Adopt();
            bool printed = false;
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan quietSince = TimeSpan.Zero;
            while (clock.ElapsedMilliseconds < maxMilliseconds && !quitRequested)
            {
                int ran = MainLoop.RunPending();
                bool changed = Refresh();
                printed |= changed;
                if (ran > 0 || changed)
                {
                    quietSince = clock.Elapsed;
                    continue;
                }
                TimeSpan left = quietFor - (clock.Elapsed - quietSince);
                if (left <= TimeSpan.Zero)
                {
                    break;
                }
                MainLoop.WaitForWork(left);
            }
            return printed;
        }

        internal static void Load(Xamarin.Forms.Application app)
        {
            application = app;
            shownChain = new List<Page>();
            shownAlert = null;
            quitRequested = false;
            lock (alerts)
            {
                alerts.Clear();
            }
            if (!subscribed)
            {
                subscribed = true;
                MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) => AddAlert(args));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) => AddAlert(args));
            }
            // Android starts the application once the activity's OnCreate has returned.
            MainLoop.Post(app.SendStart);
        }

        internal static void Quit()
        {
            quitRequested = true;
            MainLoop.Wake();
        }

        static void AddAlert(object args)
        {
            lock (alerts)
            {
                alerts.Add(args);
            }
            MainLoop.Wake();
        }

        static object TopAlert()
        {
            lock (alerts)
            {
                return alerts.Count > 0 ? alerts[alerts.Count - 1] : null;
            }
        }

        static void PrintScreen()
        {
            MainLoop.Print(Render());
        }

        /// <summary>
        /// The pages on screen, outermost first: the top modal page or the main page, then each
        /// container's current page down to the one the user sees.
        /// </summary>
        static List<Page> Chain()
        {
            List<Page> chain = new List<Page>();
            Page main = application?.MainPage;
            if (main == null)
            {
                return chain;
            }
            IReadOnlyList<Page> modals = main.Navigation.ModalStack;
            Page page = modals.Count > 0 ? modals[modals.Count - 1] : main;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                switch (page)
                {
                    case IPageContainer<Page> container:
                        page = container.CurrentPage;
                        break;
                    case FlyoutPage flyout:
                        page = flyout.Detail;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
            return chain;
        }

        /// <summary>
        /// Sends Disappearing to the pages that left the screen and Appearing to those on it, as
        /// the renderers do, and prints the screen when the pages or the alert changed.
        /// </summary>
        static bool Refresh()
        {
            if (application == null)
            {
                return false;
            }
            bool changed = false;
            for (int round = 0; round < 10; round++)
            {
                List<Page> chain = Chain();
                if (chain.SequenceEqual(shownChain))
                {
                    break;
                }
                List<Page> old = shownChain;
                shownChain = chain;
                changed = true;
                for (int i = old.Count - 1; i >= 0; i--)
                {
                    if (!chain.Contains(old[i]))
                    {
                        old[i].SendDisappearing();
                    }
                }
                foreach (Page page in chain)
                {
                    page.IsPlatformEnabled = true;
                    page.SendAppearing();
                }
            }
            object alert = TopAlert();
            if (!ReferenceEquals(alert, shownAlert))
            {
                shownAlert = alert;
                changed = true;
            }
            if (changed)
            {
                PrintScreen();
            }
            return changed;
        }

        static ConsoleScreen Screen()
        {
            return ConsoleScreen.Of(Chain(), TopAlert());
        }

        static string Tap(string text)
        {
            object alert = TopAlert();
            if (alert != null)
            {
                return ConsoleScreen.AnswersOf(alert).Any(a => string.Equals(a, text, StringComparison.OrdinalIgnoreCase))
                    ? Answer(text)
                    : "answer the alert first";
            }
            return Act(ControlKind.Tap, text);
        }

        /// <summary>FIELD may have spaces: the longest leading words that name a field are taken.</summary>
        static string Type(string rest)
        {
            if (TopAlert() != null)
            {
                return "answer the alert first";
            }
            List<ScreenControl> fields = Screen().Controls.Where(c => c.Kind == ControlKind.Field).ToList();
            for (int end = rest.Length; end > 0; end = rest.LastIndexOf(' ', end - 1))
            {
                string name = rest.Substring(0, end).Trim();
                ScreenControl field = fields.FirstOrDefault(c => c.IsNamed(name, true));
                if (field != null)
                {
                    return Run(field, end < rest.Length ? rest.Substring(end + 1) : "");
                }
            }
            return "no field named like \"" + rest + "\"";
        }

        /// <summary>Acts on the first control of kind whose name is text, else that contains it.</summary>
        static string Act(ControlKind kind, string text)
        {
            if (kind != ControlKind.Tap && TopAlert() != null)
            {
                return "answer the alert first";
            }
            if (text.Length == 0)
            {
                return "say which one";
            }
            List<ScreenControl> controls = Screen().Controls.Where(c => c.Kind == kind).ToList();
            ScreenControl control = controls.FirstOrDefault(c => c.IsNamed(text, true))
                                    ?? controls.FirstOrDefault(c => c.IsNamed(text, false));
            if (control == null)
            {
                return "nothing to " + kind.ToString().ToLowerInvariant() + " named \"" + text + "\"";
            }
            return Run(control, null);
        }

        static string Run(ScreenControl control, string argument)
        {
            try
            {
                control.Act(argument);
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        static string Answer(string text)
        {
            object alert = TopAlert();
            if (alert == null)
            {
                return "no alert is open";
            }
            List<string> answers = ConsoleScreen.AnswersOf(alert).ToList();
            int index = ConsoleScreen.IndexOfText(answers, text);
            if (index < 0)
            {
                return "answer one of: " + string.Join(", ", answers);
            }
            lock (alerts)
            {
                alerts.Remove(alert);
            }
            if (alert is AlertArguments question)
            {
                question.SetResult(question.Accept != null && index == 0);
            }
            else
            {
                ((ActionSheetArguments)alert).SetResult(answers[index]);
            }
            return null;
        }

        /// <summary>The back button: the top modal page or the main page handles it first.</summary>
        static string Back()
        {
            if (TopAlert() != null)
            {
                return "answer the alert first";
            }
            Page main = application?.MainPage;
            if (main == null)
            {
                return "no page";
            }
            IReadOnlyList<Page> modals = main.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                {
                    main.Navigation.PopModalAsync();
                }
                return null;
            }
            return main.SendBackButtonPressed() ? null : "nothing to go back to";
        }
    }
}
