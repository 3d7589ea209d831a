/*
 * Enumerates five states with no explicit values, so Load is zero, the default, and Highscores is
 * four.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Drop_Zone
{
   internal enum state
   {
      Load,
      Title,
      Playing,
      Help,
      Highscores
   }
}
