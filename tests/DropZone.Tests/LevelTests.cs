/*
 * Drives a level through the real game loop with the virtual pad and checks aiming and shooting, a
 * landed man's dynamite, a man escaping, hell mode and the level end, pause and quit, the trial
 * limit, and pad loss. Each [Fact] pairs with a script that first runs Play.To_Level, then sets up
 * state through reflection (Get, Set, Call) and yields conditions the Driver waits on, collecting
 * values into a list the test asserts once the loop exits. Pad input set between yields is seen by
 * the game on the frames that follow.
 */
using System;
using System.Collections.Generic;
using Drop_Zone;
using Microsoft.Xna.Framework;
using Xunit;

namespace DropZone.Tests
{
    public class LevelTests
    {
        static IEnumerable<Func<bool>> Aim_And_Shoot(Game1 game, List<float> angles)
        {
            foreach (Func<bool> step in Play.To_Level(game)) yield return step;
            cannon gun = game.Get<cannon>("Cannon");
            // The test expects 100050 afterwards: a gain of 100 from this helicopter, shown with
            // all six digits.
            gun.Score = 99950;
            game.Get<level_stats>("Level_Stats").Drop_Frequency = 1000000;
            game.Call("Helicopter_Create");
            helicopter target = game.Get<List<helicopter>>("Helicopter")[0];
            // Parked without speed at x 640, half of the 1280-pixel back buffer, so shots fired
            // once the cannon is back near upright are expected to hit it.
            target.Position = new Vector2(640, 150);
            target.Speed = 0;

            // Full right, full left, then full right again; each goal is the Final_Angle that
            // stick push should reach, so the third push swings the cannon back from -80 until it
            // reaches 0.
            short[] sticks = { 32767, -32768, 32767 };
            float[] goals = { 80, -80, 0 };
            for (int i = 0; i < goals.Length; i++)
            {
                float goal = goals[i];
                Pad.Axis(Pad.Left_X, sticks[i]);
                yield return () =>
                {
                    // Every frame's Final_Angle is recorded, so the test checks all values seen,
                    // not only the goals.
                    angles.Add(gun.Final_Angle);
                    // The step also waits until Angle has swung at least as far as the goal, e.g.
                    // |Angle| of 80 or more for goal 80; for goal 0 that part is always true, so
                    // the step ends as soon as Final_Angle is 0.
                    return gun.Final_Angle == goal && Math.Abs(gun.Angle) >= Math.Abs(goal);
                };
            }
            Pad.Axis(Pad.Left_X, 0);
            // With the stick released, the wait lasts until Angle is inside ±20.
            yield return () => gun.Angle < 20 && gun.Angle > -20;

            // The trigger stays fully held until it is set back to short.MinValue at the end, the
            // value Attach uses for a released trigger.
            Pad.Axis(Pad.Right_Trigger, 32767);
            yield return () => game.Get<List<bullet>>("Bullet").Count > 0;
            // The helicopter must first be worn down to 5 life and then be gone from the list.
            yield return () => target.Life == 5;
            yield return () => game.Get<List<helicopter>>("Helicopter").Count == 0;
            Pad.Axis(Pad.Right_Trigger, short.MinValue);
        }

        [Fact]
        public void Cannon_Aims_In_20_Degree_Steps_And_Ten_Hits_Destroy_A_Helicopter()
        {
            Game1 game = Play.New_Game();
            List<float> angles = new List<float>();
            Play.Run(game, Aim_And_Shoot(game, angles));

            // Only whole 20-degree steps from -80 to 80 may appear as Final_Angle, and both ends
            // must.
            Assert.All(angles, angle => Assert.True(angle % 20 == 0 && angle >= -80 && angle <= 80, angle.ToString()));
            Assert.Contains(80f, angles);
            Assert.Contains(-80f, angles);
            Assert.Equal(100050, game.Get<cannon>("Cannon").Score);
            Assert.Equal("100050", game.Get<cannon>("Cannon").Score_Display);
            Assert.Empty(game.Get<List<helicopter>>("Helicopter"));
        }

        [Fact]
        public void Landed_Man_Walks_To_The_Cannon_And_His_Dynamite_Takes_A_Life()
        {
            Game1 game = Play.New_Game();
            List<int> lives = new List<int>();
            Play.Run(game, Dynamite(game, lives));

            // Life is read before the drop and after the dynamite is gone: 10, then 9, with the
            // game still running.
            Assert.Equal(new List<int>() { 10, 9 }, lives);
            Assert.False(game.Get<bool>("Game_Over"));
        }

        static IEnumerable<Func<bool>> Dynamite(Game1 game, List<int> lives)
        {
            foreach (Func<bool> step in Play.To_Level(game)) yield return step;
            lives.Add(game.Get<cannon>("Cannon").Life);
            game.Drop_Man(400);
            yield return () => game.Get<List<man>>("Man")[0].Has_Landed;
            // The dynamite must first appear and then disappear before the life is read again.
            yield return () => game.Get<List<dynamite>>("Dynamite").Count == 1;
            yield return () => game.Get<List<dynamite>>("Dynamite").Count == 0;
            lives.Add(game.Get<cannon>("Cannon").Life);
        }

        [Fact]
        public void Man_Escaping_Off_The_Screen_Does_Not_Hold_Back_The_Next_Man()
        {
            Game1 game = Play.New_Game();
            List<float> heights = new List<float>();
            Play.Run(game, Escape(game, heights));

            // One man left means the escaping man off the left edge was removed, and the second
            // man's Y growing shows he kept falling during that frame.
            Assert.Single(game.Get<List<man>>("Man"));
            Assert.True(heights[1] > heights[0], string.Join(" ", heights));
        }

        static IEnumerable<Func<bool>> Escape(Game1 game, List<float> heights)
        {
            foreach (Func<bool> step in Play.To_Level(game)) yield return step;
            game.Drop_Man(200);
            game.Drop_Man(400);
            List<man> men = game.Get<List<man>>("Man");
            // Marked landed and escaping and moved to x -100, off the left edge, before the next
            // frame runs.
            men[0].Has_Landed = true;
            men[0].Is_Escaping = true;
            men[0].Position.X = -100;
            man next = men[1];
            heights.Add(next.Position.Y);
            // A null step lets exactly one frame run between the two height readings.
            yield return null;
            heights.Add(next.Position.Y);
        }

        [Fact]
        public void Thousand_Points_Make_Hell_Mode_Ready_And_A_Level_Ends_With_A_Star()
        {
            Game1 game = Play.New_Game();
            List<object> seen = new List<object>();
            Play.Run(game, Hell_And_Star(game, seen));

            // In order: Hell_Ready after 1000 points, cleared by A, Hell_Counter above 500, a
            // Final_Angle off the 20-degree steps, one star colour, Level 1 (a float) and a
            // Dispatch_Time of 291.
            Assert.Equal(new List<object>() { true, false, true, true, 1, 1f, 291 }, seen);
        }

        static IEnumerable<Func<bool>> Hell_And_Star(Game1 game, List<object> seen)
        {
            foreach (Func<bool> step in Play.To_Level(game)) yield return step;
            cannon gun = game.Get<cannon>("Cannon");
            // Two additions totalling 1000, so the threshold is crossed on the second.
            game.Call("Score_Update_Display", 990);
            game.Call("Score_Update_Display", 10);
            seen.Add(gun.Hell_Ready);
            yield return Pad.Tap(Pad.A);
            seen.Add(gun.Hell_Ready);
            seen.Add(gun.Hell_Counter > 500);
            Pad.Axis(Pad.Left_X, 32767);
            yield return null;
            yield return null;
            Pad.Axis(Pad.Left_X, 0);
            // During hell mode, two frames of full stick are expected to leave Final_Angle between
            // 20-degree steps.
            seen.Add(gun.Final_Angle % 20 != 0);

            // One below 1800, so the single frame that follows is expected to end the level and
            // add a star.
            game.Set("Level_Timer", 1799);
            yield return null;
            level_stats stats = game.Get<level_stats>("Level_Stats");
            seen.Add(game.Get<List<Color>>("Star_Colours").Count);
            seen.Add(stats.Level);
            seen.Add(stats.Dispatch_Time);
        }

        [Fact]
        public void Start_Pauses_And_Resumes_And_Back_Fades_To_The_Title()
        {
            Game1 game = Play.New_Game();
            List<bool> paused = new List<bool>();
            Play.Run(game, Pause_And_Quit(game, paused));

            // Pause is read after each Start tap: on, then off; Back then fades to the title.
            Assert.Equal(new List<bool>() { true, false }, paused);
            Assert.True(game.At(state.Title));
        }

        static IEnumerable<Func<bool>> Pause_And_Quit(Game1 game, List<bool> paused)
        {
            foreach (Func<bool> step in Play.To_Level(game)) yield return step;
            yield return Pad.Tap(Pad.Start);
            paused.Add(game.Get<bool>("Pause"));
            yield return Pad.Tap(Pad.Start);
            paused.Add(game.Get<bool>("Pause"));
            yield return Pad.Tap(Pad.Back);
            yield return () => game.At(state.Title);
        }

        [Fact]
        public void Trial_Limit_Stops_Play_On_The_Unlock_Screen_And_Unlocking_Needs_A_Live_Profile()
        {
            Game1 game = Play.New_Game();
            List<string> messages = new List<string>();
            Play.Run(game, Trial(game, messages));

            Assert.Equal(2, messages.Count);
            Assert.All(messages, text => Assert.StartsWith("A signed in gamer profile is required to unlock the full game", text));
            Assert.False(game.Get<bool>("Press_Start"));
        }

        static IEnumerable<Func<bool>> Trial(Game1 game, List<string> messages)
        {
            foreach (Func<bool> step in Play.To_Level(game)) yield return step;
            error message = game.Get<error>("Error");
            // 10799 leaves one frame before the limit; the check after the wait confirms the timer
            // stopped at exactly 10800 with the game paused.
            game.Set("Trial_Timer", 10799);
            yield return () => game.Get<bool>("Pause");
            Assert.Equal(10800, game.Get<int>("Trial_Timer"));
            yield return Pad.Tap(Pad.B);
            messages.Add(message.Text);
            // Cleared so the second B press, made on the title, has to set the text again.
            message.Text = null;
            yield return Pad.Tap(Pad.Back);
            yield return () => game.At(state.Title);
            yield return Pad.Tap(Pad.B);
            messages.Add(message.Text);
        }

        [Fact]
        public void Disconnected_Pad_While_Playing_Shows_A_Message()
        {
            Game1 game = Play.New_Game();
            Play.Run(game, Disconnect(game));

            Assert.Equal("CONTROLLER 1 DISCONNECTED", game.Get<error>("Error").Title);
        }

        static IEnumerable<Func<bool>> Disconnect(Game1 game)
        {
            foreach (Func<bool> step in Play.To_Level(game)) yield return step;
            // Detaching the virtual device makes pad one disconnected while the level is playing.
            Pad.Detach();
            yield return () => game.Get<error>("Error").Title != null;
            // Reattached so later tests find the pad; Attach also releases every button, stick and
            // trigger.
            Pad.Attach();
            yield return null;
        }
    }
}
