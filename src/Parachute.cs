/*
 * Public fields with no methods; callers read and update them directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Drop_Zone
{
   internal class parachute
   {
      public float Counter;
      public Vector2 Position;
      public Color Colour;
      /// <summary>
      /// Only field given a starting value; Counter starts at zero.
      /// </summary>
      public float Counter_Max = 60;
   }
}
