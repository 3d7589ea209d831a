using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Drop_Zone
{
    public enum state { Load, Title, Playing, Highscores, Help };

    public class bullet
    {
        public Vector2 Position, Direction;
        public bool Hit_Target;
    }

    public class helicopter
    {
        public Vector2 Position, Direction;
        public int Speed, Life, Blade_Count, Hit_Counter_Max;
        public float Hit_Counter;
        public bool Blade_Left;
        public float Rotation;

        public helicopter()
        {
            Hit_Counter_Max = 5;
        }
    }

    public class cloud
    {
        public Vector2 Position;
        public float Speed, Scale;
    }

    public class man
    {
        public Vector2 Position;
        public float Speed, Drift_Size, Rotation, Rot_Speed;
        public int Drop_Counter;
        public float Open_Chute;
        public int Open_Chute_Max, Scream_Pitch;
        public bool Has_Parachute, Drift, Is_Escaping, Has_Landed;
        public Color Colour;

        public man()
        {
            Open_Chute_Max = 10;
        }
    }

    public class shrapnel
    {
        public Vector2 Position, Direction;
        public Texture2D Image;
        public Color Colour;
        public float Scale, Rotation, Rot_Speed;
        public SpriteEffects Flip;
        public bool Deadly;
    }

    public class parachute
    {
        public Vector2 Position;
        public Color Colour;
        public float Counter, Counter_Max;

        public parachute()
        {
            Counter_Max = 120;
        }
    }

    public class smoke
    {
        public Vector2 Position;
        public Color Colour;
        public float Rotation, Counter, Counter_Max;
        public int Rot_Direction;
        public Texture2D Image;
    }

    public class dynamite
    {
        public int X;
        public int Timer, Timer_Max;

        public dynamite()
        {
            Timer_Max = 60;
        }
    }

    public class cannon
    {
        public float Angle, Final_Angle;
        public int Cool_Down;
        public int Life;
        public bool Hell_Ready;
        public int Hell_Score, Hell_Counter, Score;
        public string Score_Display;

        public cannon()
        {
            Life = 5;
            Score_Display = "00000";
        }
    }

    public class level_stats
    {
        public int Level, Level_Max;
        public int Color;
        public int Dispatch_Time, Drop_Frequency, Chance_Drift, Drop_Distance;
        public int Helicopter_Speed;

        public level_stats()
        {
            Level_Max = 300;
            Dispatch_Time = 300;
            Drop_Frequency = 150;
            Chance_Drift = 1;
            Drop_Distance = 20;
            Helicopter_Speed = 3;
        }
    }

    public class backdrop
    {
        public Color Color1, Color2, Spot1, Spot2;
        public float Time, Max_Time, Sway;

        public backdrop()
        {
            Max_Time = 6000;
        }
    }

    public class error
    {
        public PlayerIndex Player;
        public bool Show, Requested;
        public string Title, Text;
        public List<string> Buttons;
        public MessageBoxIcon Alert;
        public IAsyncResult Result;
    }

    public class score
    {
        public string Name;
        public int Score, Stars;
    }
}
