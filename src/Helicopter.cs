/*
 * Public fields with no methods or range checks; callers set and update every value directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Drop_Zone
{
   internal class helicopter
   {
      public bool Blade_Left;
      public int Life;
      public int Blade_Count;
      public float Hit_Counter;
      public float Rotation;
      public float Speed;
      public Vector2 Position;
      public Vector2 Direction;
      /// <summary>
      /// Only field given a starting value; Position and Direction start as zero vectors.
      /// </summary>
      public float Hit_Counter_Max = 5;
   }
}
