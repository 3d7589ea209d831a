/*
 * Holds one cloud's speed, draw scale and position as public fields with no logic; all start at
 * zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Drop_Zone
{
    //=================================
    //  Clouds/////////////////////////
    //=================================
    class cloud
    {
        public float Speed;
        public float Scale;
        public Vector2 Position;
    }
}
