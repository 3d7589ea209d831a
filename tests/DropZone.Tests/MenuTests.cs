/*
 * Runs the title screen and main menu through the real game loop and checks start-up, sign-in,
 * creating and loading the save, a corrupt save, the music toggle, exit, and the help and
 * highscore screens. Read_Save and Write_Save go straight to Play.Save_File in the test's fresh
 * data folder, reading with the same Game1.SaveGameData type the game saves. Save_With_Rows builds
 * a ten-row table so a test can preload known scores before Start is pressed; scripts either list
 * their waits inline or extend Play.To_Menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Drop_Zone;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace DropZone.Tests
{
    public class MenuTests
    {
        static Game1.SaveGameData Read_Save()
        {
            // Deserializes with the game's own SaveGameData type, so the test sees the fields as
            // the game wrote them.
            using (FileStream stream = File.OpenRead(Play.Save_File)) return (Game1.SaveGameData)new XmlSerializer(typeof(Game1.SaveGameData)).Deserialize(stream);
        }

        static void Write_Save(string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Play.Save_File));
            File.WriteAllText(Play.Save_File, text);
        }

        static string Save_With_Rows()
        {
            string rows = "";
            // Row i is named ROWi with score 9000 − 1000·i and i stars, e.g. row 3 is ROW3, 6000,
            // 3 and row 9 scores 0.
            for (int i = 0; i < 10; i++) rows += "<score><Name>ROW" + i + "</Name><Score>" + (9000 - i * 1000) + "</Score><Stars>" + i + "</Stars></score>";
            // The element names follow XmlSerializer's layout for SaveGameData's Score array of
            // score items.
            return "<?xml version=\"1.0\"?><SaveGameData><Score>" + rows + "</Score></SaveGameData>";
        }

        [Fact]
        public void Start_Reaches_The_Title_With_Clouds_And_Music()
        {
            Game1 game = Play.New_Game();
            // The null after reaching the title lets one more frame run before the asserts.
            Play.Run(game, new Func<bool>[] { () => game.At(state.Title), null });

            Assert.Equal(1280, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(720, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            Assert.True(game.Get<bool>("Press_Start"));
            Assert.Equal(50, game.Get<List<cloud>>("Cloud").Count);
            // The playlist must hold six distinct track names, one of them playing.
            Assert.Equal(6, new HashSet<string>(game.Get<List<string>>("Playlist")).Count);
            Assert.True(game.Get<Cue>("Music").IsPlaying);
            Assert.Contains(game.Get<Cue>("Music").Name, game.Get<List<string>>("Playlist"));
        }

        [Fact]
        public void Start_Signs_In_And_Creates_The_Save_File()
        {
            Game1 game = Play.New_Game();
            Play.Run(game, Play.To_Menu(game));

            // Start was pressed on the virtual pad, which is pad index 0.
            Assert.Equal(0, game.Get<int>("Primary_Pad"));
            Assert.True(game.Get<bool>("Signed_In"));
            Assert.Equal(Environment.UserName, Gamer.SignedInGamers[Microsoft.Xna.Framework.PlayerIndex.One].Gamertag);
            Game1.SaveGameData data = Read_Save();
            Assert.Equal(10, data.Score.Length);
            Assert.All(data.Score, row => Assert.Equal("........", row.Name));
        }

        [Fact]
        public void Start_Loads_An_Existing_Save_File()
        {
            Game1 game = Play.New_Game();
            Write_Save(Save_With_Rows());
            Play.Run(game, Play.To_Menu(game));

            score[] table = game.Get<score[]>("Score");
            Assert.Equal("ROW3", table[3].Name);
            Assert.Equal(6000, table[3].Score);
            Assert.Equal(3, table[3].Stars);
        }

        [Fact]
        public void Corrupt_Save_File_Shows_File_Corrupt_And_Returns_To_Press_Start()
        {
            Game1 game = Play.New_Game();
            Write_Save("this is not the game's XML");
            // Start on the title triggers the load, which fails on text that is not the game's
            // XML.
            Play.Run(game, new Func<bool>[] { () => game.At(state.Title), Pad.Tap(Pad.Start), () => game.Get<error>("Error").Title == "FILE CORRUPT" });

            Assert.True(game.Get<bool>("Press_Start"));
            Assert.False(game.Get<bool>("DataLoaded"));
        }

        static IEnumerable<Func<bool>> Music_And_Exit(Game1 game, List<bool> seen)
        {
            foreach (Func<bool> step in Play.To_Menu(game)) yield return step;
            yield return Pad.Tap(Pad.LB);
            seen.Add(game.Get<bool>("Music_Is_On"));
            seen.Add(game.Get<Cue>("Music").IsPlaying);
            yield return Pad.Tap(Pad.LB);
            // One more frame runs before the music state is read again.
            yield return null;
            seen.Add(game.Get<bool>("Music_Is_On"));
            seen.Add(game.Get<Cue>("Music").IsPlaying);
            // The first Back leaves the menu for PRESS START.
            yield return Pad.Tap(Pad.Back);
            seen.Add(game.Get<bool>("Press_Start"));
            yield return Pad.Tap(Pad.Back);
            // The second Back should end the game; this never-true wait keeps the script from
            // exiting it, so without that exit the Driver times out.
            yield return () => false;
        }

        [Fact]
        public void Menu_Turns_Music_Off_And_On_And_Back_Leads_To_Exit()
        {
            Game1 game = Play.New_Game();
            List<bool> seen = new List<bool>();
            Play.Run(game, Music_And_Exit(game, seen));

            // Music off and stopped after the first LB, on and playing after the second, then
            // PRESS START after Back.
            Assert.Equal(new List<bool>() { false, false, true, true, true }, seen);
        }

        [Fact]
        public void Menu_Shows_Help_And_Highscores_And_Returns_To_The_Title()
        {
            Game1 game = Play.New_Game();
            Write_Save(Save_With_Rows());
            List<string> seen = new List<string>();
            Play.Run(game, Help_And_Highscores(game, seen));

            Assert.Equal(new List<string>() { "Help", "Title", "Highscores", "Title" }, seen);
            // Row 0 shows 9000 and row 4 shows 5000, as Save_With_Rows wrote them.
            Assert.Contains("9000", game.Get<string[]>("Highscores_Display")[0]);
            Assert.Contains("5000", game.Get<string[]>("Highscores_Display")[4]);
        }

        static IEnumerable<Func<bool>> Help_And_Highscores(Game1 game, List<string> seen)
        {
            foreach (Func<bool> step in Play.To_Menu(game)) yield return step;
            // X and Y each open a screen, recorded as Help and then Highscores, and Back returns
            // to the title each time.
            foreach (int button in new int[] { Pad.X, Pad.Y })
            {
                yield return Pad.Tap(button);
                // Waits until the state has moved away from Title and its fade is done, whatever
                // that state is.
                yield return () => game.At(game.Get<state>("State")) && game.Get<state>("State") != state.Title;
                seen.Add(game.Get<state>("State").ToString());
                yield return Pad.Tap(Pad.Back);
                yield return () => game.At(state.Title);
                seen.Add(game.Get<state>("State").ToString());
            }
        }
    }
}
