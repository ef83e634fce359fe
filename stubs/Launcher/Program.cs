// Stand-in for Android's part: starts the MainLauncher activity, runs the UI thread, the frames, and the touch screen and keyboard read from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using KeyEvent = Android.Views.KeyEvent;
using Velleza;

/// <summary>
/// Commands, one a line: tap X Y, drag X1 Y1 X2 Y2, type TEXT, back, push KEY=VALUE... (the user
/// opens a push notification with that data), link URL (a link opened while the game runs, as
/// `am start -d URL` does: the running game activity gets it), wait N (frames), dump, quit.
/// Each command takes a frame or more; at the end of the input the program quits.
/// Options: --screen WxH (default 1440x960), --intent URL (the app is started by a link, as
/// `am start -d URL` does: the game activity, which takes links, starts with it as its data).
/// </summary>
static class Launcher
{
    const double FrameMs = 1000.0 / 60;

    static readonly UiThread ui = new UiThread();
    static readonly Queue<Action> steps = new Queue<Action>();
    static bool quit;

    static void Main(string[] args)
    {
        int width = 1440, height = 960;
        int i = Array.IndexOf(args, "--screen");
        if (i >= 0)
        {
            var size = args[i + 1].Split('x');
            width = int.Parse(size[0]);
            height = int.Parse(size[1]);
        }

        SynchronizationContext.SetSynchronizationContext(ui);
        Application.SynchronizationContext = ui;

        var launcher = typeof(GameActivity).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        var start = new Intent(Application.Context, launcher);
        int link = Array.IndexOf(args, "--intent");
        if (link >= 0)
            start = Link(args[link + 1]);
        Application.Context.StartActivity(start);

        var input = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                input.Add(line);
            input.CompleteAdding();
        }) { IsBackground = true }.Start();

        GameView view = null;
        var clock = System.Diagnostics.Stopwatch.StartNew();
        long frame = 0;
        while (!quit)
        {
            ui.RunPending();

            var current = GameActivity.I?.GameView;
            if (current != null && current != view)
            {
                view = current;
                view.SurfaceChanged(width, height);
            }
            view?.DrawFrame();

            if (steps.Count == 0)
            {
                if (input.TryTake(out var line))
                    Parse(line);
                else if (input.IsCompleted)
                    steps.Enqueue(() => quit = true);
            }
            if (steps.Count > 0)
                steps.Dequeue()();

            frame++;
            var ahead = frame * FrameMs - clock.Elapsed.TotalMilliseconds;
            if (ahead > 0)
                Thread.Sleep(TimeSpan.FromMilliseconds(ahead));
        }

        while (Activity.Current != null)
        {
            Activity.Current.Finish();
            ui.RunPending();
        }
    }

    /// <summary>A link for the game activity, which takes links.</summary>
    static Intent Link(string url)
    {
        return new Intent(Application.Context, typeof(GameActivity).Assembly.GetTypes().First(t => t.IsSubclassOf(typeof(GameActivity)))).SetData(Android.Net.Uri.Parse(url));
    }

    static void Parse(string line)
    {
        var words = line.Trim().Split(' ', 2);
        var rest = words.Length > 1 ? words[1] : "";
        float[] n = words[0] == "type" || words[0] == "push" || words[0] == "link" ? null : rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
        switch (words[0])
        {
            case "tap":
                steps.Enqueue(() => Touch(MotionEventActions.Down, n[0], n[1]));
                steps.Enqueue(() => Touch(MotionEventActions.Up, n[0], n[1]));
                break;
            case "drag":
                const int moves = 8;
                steps.Enqueue(() => Touch(MotionEventActions.Down, n[0], n[1]));
                for (int k = 1; k <= moves; k++)
                {
                    float t = k / (float)moves;
                    steps.Enqueue(() => Touch(MotionEventActions.Move, n[0] + (n[2] - n[0]) * t, n[1] + (n[3] - n[1]) * t));
                }
                steps.Enqueue(() => Touch(MotionEventActions.Up, n[2], n[3]));
                break;
            case "type":
                steps.Enqueue(() => Type(rest));
                break;
            case "push":
                steps.Enqueue(() => Com.OneSignal.OneSignal.Current.OpenNotification(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(pair => pair.Split('=', 2)).ToDictionary(pair => pair[0], pair => (object)pair[1])));
                break;
            case "link":
                steps.Enqueue(() => Activity.Current?.NewIntent(Link(rest)));
                break;
            case "back":
                steps.Enqueue(Back);
                break;
            case "wait":
                for (int k = 0; k < (int)n[0]; k++)
                    steps.Enqueue(() => { });
                break;
            case "dump":
                steps.Enqueue(Dump);
                break;
            case "quit":
                steps.Enqueue(() => quit = true);
                break;
            case "":
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    /// <summary>
    /// Back leaves an app that the game opened (a page, the store, mail), else goes to the activity.
    /// </summary>
    static void Back()
    {
        if (Activity.Current?.InBackground == true)
            Activity.Current.Return();
        else
            Activity.Current?.OnBackPressed();
    }

    static void Touch(MotionEventActions action, float x, float y)
    {
        Activity.Current?.DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, x, y, 0));
    }

    /// <summary>
    /// Text goes to the device keyboard when the game shows it, else key by key to the activity.
    /// </summary>
    static void Type(string text)
    {
        if (Keyboard.Visible)
        {
            Keyboard.Typed(text);
            return;
        }
        foreach (var c in text)
        {
            Activity.Current?.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, c));
            Activity.Current?.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, c));
        }
    }

    /// <summary>
    /// Prints the stage as the screen shows it: each sprite's class, name, screen position and
    /// size, visibility, text and texture.
    /// </summary>
    static void Dump()
    {
        Console.WriteLine("dump:");
        if (Stage2D.I != null)
            Dump(Stage2D.I, 0, true);
        Console.WriteLine("end dump");
    }

    static void Dump(Sprite2D sprite, int depth, bool shown)
    {
        shown &= sprite.Visible;
        var topLeft = sprite.LocalToGlobal(0, 0);
        var bottomRight = sprite.LocalToGlobal(sprite.GetNaturalWidth(), sprite.GetNaturalHeight());
        var text = sprite is Label label ? $" text=\"{label.Text}\"" : sprite is TextureSprite texture ? $" src={texture.Src}" : "";
        Console.WriteLine(FormattableString.Invariant($"{new string(' ', depth * 2)}{sprite.GetType().Name}{(sprite.Name != null ? " name=" + sprite.Name : "")} at=({topLeft.x:0},{topLeft.y:0}) size=({bottomRight.x - topLeft.x:0}x{bottomRight.y - topLeft.y:0}){(shown ? "" : " hidden")}{text}"));
        for (var child = sprite.FirstChild; child != null; child = child.Next)
            Dump(child, depth + 1, shown);
    }

    /// <summary>The UI thread: what is posted to it runs in the frame loop, in order.</summary>
    class UiThread : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> pending = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => pending.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Current == this)
                d(state);
            else
            {
                using var done = new ManualResetEventSlim();
                Post(s => { d(s); done.Set(); }, state);
                done.Wait();
            }
        }

        public void RunPending()
        {
            int count = pending.Count;
            while (count-- > 0 && pending.TryDequeue(out var item))
                item.Item1(item.Item2);
        }
    }
}
