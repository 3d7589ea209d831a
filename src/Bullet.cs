/*
 * Holds per-bullet state and shared math helpers: converting between angles and direction vectors
 * with zero pointing up the screen, normalised aiming vectors, and random numbers from one shared
 * generator.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Drop_Zone
{
    //=================================
    //  Bullets////////////////////////
    //=================================
    class bullet
    {
        public Vector2 Position;
        public Vector2 Direction;
        public bool Hit_Target;
    }
    //=================================
    //  MyMath/////////////////////////
    //=================================
    static class MyMath
    {
        private static Random randomize = new Random();

        /// <summary>
        /// The angle is measured clockwise from up, with Y growing downward: (0,-1) gives 0 and
        /// (1,0) gives π/2.
        /// </summary>
        public static float GetAngle(Vector2 Vector)
        {
            return (float)(Math.Atan2(Vector.X, -Vector.Y));
        }

        public static Vector2 GetVector(float Angle)
        {
            return new Vector2((float)(Math.Sin(Angle)), (float)(-Math.Cos(Angle)));
        }

        public static Vector2 PointTo(Vector2 Source, Vector2 Target)
        {
            Target -= Source;
            Target.Normalize();
            return Target;
        }

        /// <summary>
        /// Adding 1 to Max makes the upper bound inclusive, so (1, 6) returns 1 to 6.
        /// </summary>
        public static int GetRandomInteger(int Min, int Max)
        {
            return randomize.Next(Min, Max + 1);
        }

        public static double GetRandomDouble()
        {
            return randomize.NextDouble();
        }
    }
}
