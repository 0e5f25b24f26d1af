using Microsoft.Xna.Framework;

namespace AvatarPlatformer
{
    /// <summary>
    /// A block that Player lands on. State 0 is untouched, 40 is touched, and 1 is falling and no
    /// longer solid.
    /// </summary>
    public class Faller
    {
        public bool alive;
        public int state;
        public Vector3 newposition;
    }
}
