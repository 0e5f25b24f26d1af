// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices, which MonoGame lacks: the console's
// sign-in service and avatar renderer. One local gamer is signed in as PlayerIndex.One, the Guide
// is never shown, and the renderer keeps its matrices but draws nothing.
using System;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static bool IsVisible { get { return false; } }
    }

    public abstract class Gamer
    {
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }
    }

    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag)
        {
            Gamertag = gamertag;
        }
    }

    public sealed class SignedInGamerCollection
    {
        private readonly SignedInGamer localGamer = new SignedInGamer(Environment.UserName);

        public SignedInGamer this[PlayerIndex index]
        {
            get { return index == PlayerIndex.One ? localGamer : null; }
        }
    }

    public sealed class AvatarDescription
    {
        private static readonly Random random = new Random();

        public AvatarDescription(byte[] data)
        {
            Description = data;
        }

        public byte[] Description { get; private set; }

        public bool IsValid { get { return Description != null && Description.Length > 0; } }

        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            // Completes at once with the gamer's gamertag bytes as the description, whereas XNA
            // fetches that gamer's own avatar description.
            return new CompletedAsyncResult(new AvatarDescription(Encoding.UTF8.GetBytes(gamer.Gamertag)), callback, state);
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return (AvatarDescription)((CompletedAsyncResult)result).Result;
        }

        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[16];
            random.NextBytes(data);
            return new AvatarDescription(data);
        }
    }

    public class AvatarRenderer : IDisposable
    {
        public AvatarRenderer(AvatarDescription avatarDescription)
        {
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        /// <summary>
        /// Draws nothing here, unlike XNA's AvatarRenderer, which renders the posed avatar.
        /// </summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }

        public void Dispose()
        {
        }
    }

    public enum AvatarAnimationPreset
    {
    }

    public class AvatarAnimation
    {
        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
        }
    }

    public struct AvatarExpression
    {
    }
}
