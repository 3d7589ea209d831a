/*
 * Plays the game through its real loop to a game over and checks what happens to the highscore
 * table and the save file. Game_Over is the shared script: it reaches a level through
 * Play.To_Level, keeps a copy of the save file's bytes, leaves the cannon one life, optionally
 * adds points, drops a man at x 600, then taps A and waits for the expected screen with no save
 * pending. Each test makes a fresh game with its own data folder, runs a script, then reads
 * private fields through Play's reflection helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Drop_Zone;
using Xunit;

namespace DropZone.Tests
{
    public class HighscoreTests
    {
        static IEnumerable<Func<bool>> Game_Over(Game1 game, int points, state next, List<byte[]> files)
        {
            foreach (Func<bool> step in Play.To_Level(game)) yield return step;
            // The copy is taken once To_Level has finished, so the save file already exists and a
            // later comparison shows whether game over rewrote it.
            files.Add(File.ReadAllBytes(Play.Save_File));
            // With one life left, the dropped man's dynamite ends the game; LevelTests shows one
            // dynamite takes one life.
            game.Get<cannon>("Cannon").Life = 1;
            if (points > 0) game.Call("Score_Update_Display", points);
            game.Drop_Man(600);
            yield return () => game.Get<bool>("Game_Over");
            yield return Pad.Tap(Pad.A);
            // SaveGameRequested back at zero means any save begun at game over has finished before
            // the script ends.
            yield return () => game.At(next) && game.Get<int>("SaveGameRequested") == 0;
        }

        [Fact]
        public void New_Highscore_Is_Named_Sorted_In_Saved_And_Shown()
        {
            Game1 game = Play.New_Game();
            Play.Run(game, Game_Over(game, 1234, state.Highscores, new List<byte[]>()));

            score[] table = game.Get<score[]>("Score");
            Assert.Equal(Environment.UserName.Length > 15 ? Environment.UserName.Remove(15) : Environment.UserName, table[0].Name);
            Assert.Equal(1234, table[0].Score);
            // Empty rows hold eight dots; the new score took row 0 above them.
            Assert.Equal("........", table[1].Name);
            Assert.Contains("1234", game.Get<string[]>("Highscores_Display")[0]);
            string file = File.ReadAllText(Play.Save_File);
            Assert.Contains("<Score>1234</Score>", file);
            Assert.Contains("<Name>" + table[0].Name + "</Name>", file);
        }

        [Fact]
        public void Score_Not_Above_The_Lowest_Row_Returns_To_The_Title_And_Leaves_The_File()
        {
            Game1 game = Play.New_Game();
            List<byte[]> files = new List<byte[]>();
            // Zero points do not beat the lowest row, so game over leads straight to the title.
            Play.Run(game, Game_Over(game, 0, state.Title, files));

            // Equal bytes show the save file was not rewritten.
            Assert.Equal(files[0], File.ReadAllBytes(Play.Save_File));
            Assert.Equal("........", game.Get<score[]>("Score")[9].Name);
        }

        [Fact]
        public void Highscore_That_Cannot_Be_Saved_Tells_The_Player()
        {
            Game1 game = Play.New_Game();
            Play.Run(game, Unwritable_Save(game));

            Assert.Equal("SAVE FAILED", game.Get<error>("Error").Title);
        }

        // The save file stands in a folder of the same name by the time the game is over, so it can't be written.
        static IEnumerable<Func<bool>> Unwritable_Save(Game1 game)
        {
            foreach (Func<bool> step in Game_Over(game, 1234, state.Highscores, new List<byte[]>()))
            {
                yield return step;
                // Runs once, right after the wait for Game_Over succeeds and before A is tapped;
                // once the folder exists, later steps skip it.
                if (!game.Get<bool>("Game_Over") || Directory.Exists(Play.Save_File)) continue;
                File.Delete(Play.Save_File);
                Directory.CreateDirectory(Play.Save_File);
            }
        }
    }
}
