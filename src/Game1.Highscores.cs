/*
 * Fills Highscores_Display and Highscores_Scale, which Highscores_Draw reads, from each Score
 * entry. Entries still holding the eight-dot placeholder name get a fixed zero string and the base
 * scale.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Drop_Zone
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        void Highscores_Init()
        {
            for (int i = 0; i < Score.Length; i++)
            {
                if (Score[i].Name != "........")
                {
                    Highscores_Display[i] = Score[i].Score.ToString().PadLeft(12, '.');
                    // Example: score 1234 with 1 star pads to ........1234, is cut to ..1234, and
                    // ends as ..1234.....1.
                    Highscores_Display[i] = Highscores_Display[i].Remove(0, 6) + "..." + Score[i].Stars.ToString().PadLeft(3, '.');
                    Highscores_Scale[i] = 0.5f + ((float)Score[i].Name.Length / 15) * 0.25f;
                }
                else
                {
                    Highscores_Display[i] = "000000......000";
                    Highscores_Scale[i] = 0.5f;
                }
            }
        }
    }
}
