using Microsoft.Xna.Framework;

namespace AvatarPlatformer
{
    /// <summary>
    /// A 64 wide platform that Player rides and is pushed away by.
    /// </summary>
    public class MovingPlatform
    {
        public bool alive;
        public Vector3 position, velocity;
    }
}
