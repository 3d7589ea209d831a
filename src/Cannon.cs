/*
 * Plain cannon state with no behaviour: Life starts at 10, the other counters and both angles
 * start at zero, and Score_Display starts null.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Drop_Zone
{
    //=================================
    //  Cannon/////////////////////////
    //=================================
    class cannon
    {
        public bool Hell_Ready;

        public int Cool_Down;
        public int Life = 10;
        public int Score;
        public int Hell_Counter;
        public int Hell_Score;

        public float Angle;
        public float Final_Angle;

        public string Score_Display;
    }
}
