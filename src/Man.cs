/*
 * Public fields with no methods; its four flags are separate booleans, so nothing here keeps them
 * consistent with each other.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Drop_Zone
{
   internal class man
   {
      public bool Has_Parachute;
      public bool Is_Escaping;
      public bool Has_Landed;
      public bool Drift;
      public int Drop_Counter;
      public float Speed;
      public float Rotation;
      public float Rot_Speed;
      public float Open_Chute;
      public float Drift_Size;
      public Vector2 Position;
      public Color Colour;
      /// <summary>
      /// Only field with a starting value; Colour starts as all-zero transparent black.
      /// </summary>
      public float Open_Chute_Max=10;
   }
}
