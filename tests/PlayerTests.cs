/*
 * Xunit tests that drive a Player on level 1 through a GameRunner, one runner per test in a using
 * block. Each test sets input with Stick and Button or moves the player with Place, advances whole
 * frames, and then asserts exact positions, velocities, flags, playing cues or animation clips.
 * The private avatarDescription and customAnimations fields are read by reflection. Many expected
 * values are exact numbers, so changes to speeds, gravity or frame timing in the game show up
 * here.
 */
using System;
using System.Reflection;
using System.Text;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace AvatarPlatformer.Tests
{
    /// <summary>
    /// The player's jobs on level 1: the floor's top is at Y = -416, the start at X = 112, a ceiling
    /// over columns 8 to 10, a spike in column 14, a wall in column 20 and a slope in column 30.
    /// </summary>
    public class PlayerTests
    {
        /// <summary>
        /// Positions are compared to this value exactly, so a player standing on the floor has Y
        /// equal to -416.
        /// </summary>
        const float Floor = -416;

        [Fact]
        public void StartsAtTheLevelStartWithTheSignedInGamersAvatar()
        {
            using (var run = new GameRunner())
            {
                // If the field is renamed, GetField returns null and GetValue throws, so the test
                // fails before its assertion.
                var description = (AvatarDescription)typeof(Player).GetField("avatarDescription", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(run.Player);
                // The description bytes must equal the UTF-8 bytes of the gamertag signed in on
                // player one.
                Assert.Equal(Encoding.UTF8.GetBytes(Gamer.SignedInGamers[PlayerIndex.One].Gamertag), description.Description);
                Assert.NotNull(run.Player.AvatarModel);
                Assert.Equal(new Vector3(112, Floor, 0), run.Player.startPosition);
                // Five frames at the start must leave Y on the floor, so the player neither sinks
                // nor bounces when it spawns.
                run.Frames(5);
                Assert.Equal(Floor, run.Player.position.Y);
                Assert.Equal(AnimationType.Idle, run.Player.CurrentAnimation);
            }
        }

        [Fact]
        public void RunsRightWithTheStickAndLeftWithTheDPad()
        {
            using (var run = new GameRunner())
            {
                run.Stick(1);
                run.Frames(20);
                // Twenty frames at up to 4.5 per frame cover 60 to 80 pixels, which leaves room
                // for the speed to build up first.
                Assert.InRange(run.Player.velocity.X, 4, 4.5f);
                Assert.InRange(run.Player.position.X, 112 + 60, 112 + 80);
                // The stick goes back to zero first, so the D-pad alone must set the direction.
                run.Stick(0);
                run.Button(GameRunner.DPadLeft, true);
                run.Frames(20);
                Assert.InRange(run.Player.velocity.X, -4.5f, -4);
                Assert.InRange(run.Player.position.X, 112, 112 + 40);
                Assert.Equal(Floor, run.Player.position.Y);
            }
        }

        [Fact]
        public void JumpPlaysJump1AndTheDoubleJumpWorksOnceInTheAir()
        {
            using (var run = new GameRunner())
            {
                run.Frames(2);
                run.Button(GameRunner.A, true);
                run.Frames(1);
                // Positive Y is up, since the floor is negative and jumps raise Y.
                Assert.Equal(20, run.Player.velocity.Y);
                Assert.Contains("jump1", run.PlayingCues());
                run.Frames(5);
                // With A still held, five frames take 2.5 off the speed: 20 - 5 × 0.5 = 17.5.
                Assert.Equal(17.5f, run.Player.velocity.Y);
                run.Button(GameRunner.A, false);
                run.Frames(10);
                // The air jump sets the vertical speed to 17.5, whatever the fall had brought it
                // to.
                run.Jump();
                Assert.Equal(17.5f, run.Player.velocity.Y);
                // A second air jump does not set 17.5 again; the speed reads 1 lower, at 16.5.
                run.Jump();
                Assert.Equal(16.5f, run.Player.velocity.Y);
                run.Frames(120);
                Assert.Equal(Floor, run.Player.position.Y);
            }
        }

        [Fact]
        public void WallContactSlidesSlowlyAndAWallJumpKicksAway()
        {
            using (var run = new GameRunner())
            {
                // The player starts in the air, 76 above the floor, and the stick pushes it right
                // into the wall.
                run.Place(630, -340);
                run.Stick(1);
                run.Frames(2);
                Assert.True(run.Player.onwall);
                float y = run.Player.position.Y;
                run.Frames(1);
                // Touching the wall, the player drops exactly 4 pixels per frame.
                Assert.Equal(y - 4, run.Player.position.Y);
                Assert.Equal(AnimationType.Wall, run.Player.CurrentAnimation);
                run.Button(GameRunner.A, true);
                run.Frames(1);
                // The wall jump sends the player left at 10 and up at 20, the same upward speed as
                // a floor jump.
                Assert.Equal(-10, run.Player.velocity.X);
                Assert.Equal(20, run.Player.velocity.Y);
                run.Frames(5);
                // Five frames after the kick the player is 30 to 70 pixels left of where it began.
                Assert.InRange(run.Player.position.X, 560, 600);
                Assert.False(run.Player.onwall);
            }
        }

        [Fact]
        public void ASlopeSlidesThePlayerDownItWhateverTheStickSays()
        {
            using (var run = new GameRunner())
            {
                // The player is placed 16 above the floor, over the slope.
                run.Place(975, -400);
                run.Stick(1);
                run.Frames(1);
                Assert.True(run.Player.sliding);
                // The stick points right, yet the speed is leftward, so the slope sets the
                // direction.
                Assert.InRange(run.Player.velocity.X, -4.5f, -4);
                Assert.Equal(AnimationType.Slide, run.Player.CurrentAnimation);
                run.Frames(6);
                Assert.True(run.Player.position.X < 950);
            }
        }

        [Fact]
        public void ASolidTileStopsAFallAndACeilingStopsARise()
        {
            using (var run = new GameRunner())
            {
                // Dropped from 116 above the floor, the player must land and stop on it within 20
                // frames.
                run.Place(112, -300);
                run.Frames(20);
                Assert.Equal(Floor, run.Player.position.Y);

                // The highest the feet reach in a jump from the floor at x.
                float HighestJumpFrom(float x)
                {
                    // One frame after placing lets the player settle on the floor before it jumps.
                    run.Place(x, Floor);
                    run.Frames(1);
                    run.Jump();
                    float highest = Floor;
                    // Twenty frames are enough for the rise, which the ceiling cuts short.
                    for (int i = 0; i < 20; i++)
                    {
                        run.Frames(1);
                        highest = Math.Max(highest, run.Player.position.Y);
                    }
                    return highest;
                }
                // The ceiling's lowest edge is at -288 and the player is 60 tall.
                Assert.Equal(-348, HighestJumpFrom(304));
                // The player lands again before the next jump starts from the floor.
                run.Frames(60);
                Assert.Equal(Floor, run.Player.position.Y);

                // A ceiling slope (tile 49) that rises to the right: 10 pixels into it, it is 10 higher.
                run.Game.levelArray[9, 10] = 49;
                // -338 is the flat ceiling's -348 plus the 10 pixels.
                Assert.Equal(-338, HighestJumpFrom(330));
            }
        }

        [Fact]
        public void ASpikeFaintsThePlayerWhoIsBackAtTheStartAfterTheFaint()
        {
            using (var run = new GameRunner())
            {
                run.RunIntoHazard(430);
                Assert.Contains("death", run.PlayingCues());
                Assert.Equal(AnimationType.Die, run.Player.CurrentAnimation);
                // With no input, the player stays put after it reappears, so its position can be
                // compared exactly.
                run.Stick(0);
                // Thirty-five frames in, the faint is still running and the player has not yet
                // been moved back.
                run.Frames(35);
                Assert.True(run.Player.faintTimer > 0);
                Assert.NotEqual(run.Player.startPosition.X, run.Player.position.X);
                // Twelve more frames end the faint, so it ends between frame 36 and frame 47.
                run.Frames(12);
                Assert.Equal(0, run.Player.faintTimer);
                Assert.Equal(new Vector2(112, Floor), new Vector2(run.Player.position.X, run.Player.position.Y));
            }
        }

        [Fact]
        public void TheAnimationFollowsTheStateAndAClipLoops()
        {
            using (var run = new GameRunner())
            {
                // The array is indexed by the AnimationType value cast to int.
                var clips = (CustomAvatarAnimationPlayer[])typeof(Player).GetField("customAnimations", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(run.Player);
                // Standing still plays the idle clip on from where it was.
                run.Frames(10);
                Assert.Equal(AnimationType.Idle, run.Player.CurrentAnimation);
                Assert.True(clips[(int)AnimationType.Idle].CurrentPosition > TimeSpan.FromMilliseconds(100));
                run.Stick(1);
                run.Frames(70);
                Assert.Equal(AnimationType.Run, run.Player.CurrentAnimation);
                // Seventy frames of 16 ms are past the one second clip, which started again.
                Assert.InRange(clips[(int)AnimationType.Run].CurrentPosition, TimeSpan.FromMilliseconds(1), TimeSpan.FromMilliseconds(300));
                run.Jump();
                Assert.Equal(AnimationType.Jump, run.Player.CurrentAnimation);
                run.Frames(33);
                Assert.Equal(AnimationType.Fall, run.Player.CurrentAnimation);
                // Eighty milliseconds later the fall clip is past 50 ms, so it kept playing and
                // did not restart each frame.
                run.Frames(5);
                Assert.Equal(AnimationType.Fall, run.Player.CurrentAnimation);
                Assert.True(clips[(int)AnimationType.Fall].CurrentPosition > TimeSpan.FromMilliseconds(50));
            }
        }
    }
}
