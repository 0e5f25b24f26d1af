using Microsoft.Xna.Framework;

namespace AvatarPlatformer
{
    /// <summary>
    /// A 64 wide platform that Player rides and is pushed away by. It moves from baseposition, where
    /// it was placed, to 128 units to the right and back.
    /// </summary>
    public class MovingPlatform
    {
        public bool alive;
        public Vector3 position, velocity, baseposition;
    }
}
