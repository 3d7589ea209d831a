using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Drop_Zone;
using Microsoft.Xna.Framework;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DropZone.Tests
{
    // The SDL virtual game controller that stands in for pad one (attached once per process).
    static class Pad
    {
        /// <summary>
        /// SDL virtual joystick button indices, as passed to Button and Tap.
        /// </summary>
        public const int A = 0, B = 1, X = 2, Y = 3, Back = 4, Start = 6, LB = 9;
        public const int Left_X = 0, Right_Trigger = 5;

        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickDetachVirtual(int device_index);
        [DllImport("libSDL2-2.0.so.0")] static extern IntPtr SDL_JoystickOpen(int device_index);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        static IntPtr Joystick;
        static int Device = -1;

        // Attaches the pad the first time; every time, lets go of all its buttons, sticks and triggers.
        public static void Attach()
        {
            // Device < 0 means no pad is attached; six axes and fifteen buttons, matching the
            // loops below.
            if (Device < 0) Joystick = SDL_JoystickOpen(Device = SDL_JoystickAttachVirtual(1, 6, 15, 0));
            for (int i = 0; i < 15; i++) Button(i, false);
            // Axes 0 to 3 are centred at 0; axes 4 and 5 are triggers, released at short.MinValue.
            for (int i = 0; i < 6; i++) Axis(i, i < 4 ? (short)0 : short.MinValue);
        }

        public static void Detach()
        {
            SDL_JoystickDetachVirtual(Device);
            // The next Attach then creates a new virtual pad.
            Device = -1;
        }

        public static void Button(int button, bool down) { SDL_JoystickSetVirtualButton(Joystick, button, (byte)(down ? 1 : 0)); }

        public static void Axis(int axis, short value) { SDL_JoystickSetVirtualAxis(Joystick, axis, value); }

        // Holds a button for two frames, then lets it go for a frame.
        public static Func<bool> Tap(int button)
        {
            int frames = 0;
            // The button goes down when the step is yielded, before the Driver first polls it.
            Button(button, true);
            return () =>
            {
                // Calls 1 and 2 hold the button, call 3 releases it, and call 4 returns true.
                if (++frames == 3) Button(button, false);
                return frames > 3;
            };
        }
    }

    // Runs the real game loop; the script yields what to wait for before its next step (null: one frame).
    class Driver : GameComponent
    {
        readonly IEnumerator<Func<bool>> Script;
        Func<bool> Wait;
        int Waited;

        public Driver(Game game, IEnumerable<Func<bool>> script) : base(game) { Script = script.GetEnumerator(); }

        public override void Update(GameTime gameTime)
        {
            // The wait is polled once per frame until it returns true.
            if (Wait != null && !Wait())
            {
                // About 4000 frames; the exception leaves game.Run and reaches the test through
                // On_Game_Thread.
                if (++Waited > 4000) throw new TimeoutException("the game never reached the awaited state");
                return;
            }
            // The count restarts for each wait.
            Waited = 0;
            if (Script.MoveNext()) Wait = Script.Current;
            else Game.Exit();
        }
    }

    static class Play
    {
        // Every game is made and run on this one thread, and kept: none is disposed or collected (PORTING.md).
        static readonly BlockingCollection<Task> Work = new BlockingCollection<Task>();
        static readonly List<Game1> Games = new List<Game1>();

        static Play()
        {
            // A single consumer, so tasks run one at a time and in order on this thread.
            Thread thread = new Thread(() => { foreach (Task task in Work.GetConsumingEnumerable()) task.RunSynchronously(); });
            // Lets the process end while this thread is still waiting for work.
            thread.IsBackground = true;
            thread.Start();
        }

        static Game1 On_Game_Thread(Func<Game1> work)
        {
            Task<Game1> task = new Task<Game1>(work);
            Work.Add(task);
            // Blocks the test until the game thread finishes the work; GetResult rethrows any
            // exception it threw.
            return task.GetAwaiter().GetResult();
        }

        // A new game whose storage device is a fresh folder.
        public static Game1 New_Game()
        {
            // The variable is process-wide, which is why tests in this assembly never run in
            // parallel.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("dropzone").FullName);
            return On_Game_Thread(() =>
            {
                Game1 game = new Game1();
                // Update runs every tick without waiting for the fixed step, so waits measured in
                // frames pass quickly.
                game.IsFixedTimeStep = false;
                Games.Add(game);
                // Releases any button or trigger a previous test left held.
                Pad.Attach();
                return game;
            });
        }

        public static void Run(Game1 game, IEnumerable<Func<bool>> script)
        {
            On_Game_Thread(() =>
            {
                game.Components.Add(new Driver(game, script));
                game.Run();
                return game;
            });
        }

        public static string Save_File
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "DropZone_Save", "DropZone_Save.sav"); }
        }

        public static T Get<T>(this Game1 game, string field)
        {
            // The name must match a private instance field of Game1, and T its type.
            return (T)typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }

        public static void Set(this Game1 game, string field, object value)
        {
            typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, value);
        }

        public static void Call(this Game1 game, string method, params object[] args)
        {
            typeof(Game1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, args);
        }

        public static bool At(this Game1 game, state screen)
        {
            // True only on that screen with no fade in progress.
            return game.Get<state>("State") == screen && game.Get<int>("Fade") == 0 && game.Get<int>("FadeTarget") == 0;
        }

        // From the start to the main menu, as a player does: Start on PRESS START.
        public static IEnumerable<Func<bool>> To_Menu(Game1 game)
        {
            yield return () => game.At(state.Title);
            yield return Pad.Tap(Pad.Start);
            // The save must be loaded and no save still pending before menu input is sent.
            yield return () => game.Get<bool>("DataLoaded") && game.Get<int>("SaveGameRequested") == 0;
        }

        // From the main menu into a level.
        public static IEnumerable<Func<bool>> To_Level(Game1 game)
        {
            foreach (Func<bool> step in To_Menu(game)) yield return step;
            yield return Pad.Tap(Pad.A);
            yield return () => game.At(state.Playing);
            // This runs in the same frame that finds Playing reached.
            game.Set("Dispatch_Timer_Max", 1000000);
        }

        // A man dropped just above the ground at x, who lands safely and walks to the cannon.
        public static void Drop_Man(this Game1 game, float x)
        {
            game.Call("Man_Create", new Vector2(x, 600));
        }
    }
}
