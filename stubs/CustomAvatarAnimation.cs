// Stand-in for the custom avatar animation library that Player uses: clip data loaded with
// Content.Load, and a player that moves through a clip and poses the avatar's bones from its keyframes.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    public class Keyframe
    {
        public int Bone { get; set; }
        public TimeSpan Time { get; set; }
        public Matrix Transform { get; set; }
    }

    public class CustomAvatarAnimationData
    {
        public string Name { get; set; }
        public TimeSpan Length { get; set; }
        public List<Keyframe> Keyframes { get; set; }
    }

    public class CustomAvatarAnimationPlayer
    {
        /// <summary>The number of bones in an avatar.</summary>
        public const int BoneCount = 71;

        private readonly TimeSpan length;
        private readonly IList<Keyframe> keyframes;
        private readonly Matrix[] boneTransforms = new Matrix[BoneCount];

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, IList<Keyframe> keyframes,
            IList<KeyValuePair<TimeSpan, AvatarExpression>> expressionKeyframes)
        {
            this.length = length;
            this.keyframes = keyframes;
        }

        public TimeSpan CurrentPosition { get; set; }

        public TimeSpan Length { get { return length; } }

        public IList<Matrix> BoneTransforms { get { return boneTransforms; } }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = CurrentPosition + elapsedAnimationTime;
            if (position > length)
                position = loop ? TimeSpan.FromTicks(position.Ticks % length.Ticks) : length;
            CurrentPosition = position;

            // Each bone takes its latest keyframe at or before the position.
            TimeSpan[] latest = new TimeSpan[BoneCount];
            for (int bone = 0; bone < BoneCount; bone++)
            {
                boneTransforms[bone] = Matrix.Identity;
                latest[bone] = TimeSpan.MinValue;
            }
            foreach (Keyframe keyframe in keyframes)
            {
                if (keyframe.Time <= position && keyframe.Time >= latest[keyframe.Bone])
                {
                    boneTransforms[keyframe.Bone] = keyframe.Transform;
                    latest[keyframe.Bone] = keyframe.Time;
                }
            }
        }
    }
}
