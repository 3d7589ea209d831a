/*
 * State for one smoke sprite: texture, position, rotation with Rot_Direction, and a Counter paired
 * with Counter_Max; the numbers start at zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Drop_Zone
{
    //=================================
    //  Smoke//////////////////////////
    //=================================
    class smoke
    {
        public int Rot_Direction;

        public float Rotation;
        public float Counter;
        public float Counter_Max;

        public Vector2 Position;

        public Texture2D Image;
    }
}
