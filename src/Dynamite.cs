/*
 * Stores a dynamite's X value and a Timer starting at zero, with Timer_Max defaulting to 120.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Drop_Zone
{
    //=================================
    //  Dynamite///////////////////////
    //=================================
    class dynamite
    {
        public int X;
        public int Timer_Max = 120;
        public int Timer;
    }
}
