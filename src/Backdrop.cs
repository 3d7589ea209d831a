/*
 * Plain record of public fields with no methods; callers read and write them directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Drop_Zone
{
   internal class backdrop
   {
      public float Time;
      public float Sway;
      public Color Color1;
      public Color Color2;
      public Color Spot1;
      public Color Spot2;
      /// <summary>
      /// Only field set at construction; the rest start at zero.
      /// </summary>
      public float Max_Time = 1800;
   }
}
