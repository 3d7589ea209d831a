/*
 * A record pairing a name with a score and a star count.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Drop_Zone
{
    public class score
    {
            public string Name;
            public int Score;
            public int Stars;
    }
}
