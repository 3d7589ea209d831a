/*
 * Per-level tuning values: Level starts at 0 with Level_Max 28, Color at 20 and Helicopter_Speed
 * at 5, while the dispatch, drop and drift values start at zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Drop_Zone
{
    //=================================
    //  Level Status///////////////////
    //=================================
    class level_stats
    {
        public int Color = 20;
        public float Level = 0;
        public float Level_Max = 28;
        public int Dispatch_Time;
        public int Drop_Frequency;
        public int Drop_Distance;
        public float Helicopter_Speed = 5;
        public int Chance_Drift;
    }
}
