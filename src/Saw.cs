using Microsoft.Xna.Framework;

namespace AvatarPlatformer
{
    /// <summary>
    /// A saw that faints Player. In saws it orbits baseposition at baserotation; in sawsone it stays at
    /// position.
    /// </summary>
    public class Saw
    {
        public bool alive;
        public Vector3 position, baseposition;
        public float baserotation;
    }
}
