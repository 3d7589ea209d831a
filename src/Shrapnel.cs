/*
 * Describes one shrapnel piece for motion and drawing: position, direction, rotation with
 * Rot_Speed, scale, texture, tint and sprite flip, plus a Deadly flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Drop_Zone
{
    //=================================
    //  Shrapnel///////////////////////
    //=================================
    class shrapnel
    {
        public bool Deadly;
        public float Rotation;
        public float Rot_Speed;
        public float Scale;
        public Vector2 Position;
        public Vector2 Direction;
        public Texture2D Image;
        public Color Colour;
        public SpriteEffects Flip;
    }
}
