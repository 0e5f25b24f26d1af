/*
 * Drives the real game through GameRunner on level 1 and checks the camera's behaviour frame by
 * frame. It covers easing toward the player, clamping to the level, zoom limits, a blended
 * override, a shake that decays, snapping on a restart, and the view area. Each test places the
 * player, runs a number of frames, and reads finalPosition or the transformation. Position holds
 * the shaken view, while finalPosition holds the followed point.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace AvatarPlatformer.Tests
{
    /// <summary>
    /// The camera's jobs, on level 1 (40 by 15 tiles): at the normal zoom of 500 it keeps X within
    /// 405..882 and Y within -270..-250.
    /// </summary>
    public class CameraTests
    {
        /// <summary>
        /// Feet height standing on the floor of row 13: -13 × 32 = -416.
        /// </summary>
        const float Floor = -416;

        static Vector2 Shake(MyCamera camera)
        {
            // Subtracts the fixed 20-unit Y gap between Position and finalPosition, so that
            // without a shake this gives zero and otherwise only the shake's offset.
            return new Vector2(camera.Position.X - camera.finalPosition.X, camera.Position.Y - camera.finalPosition.Y - 20);
        }

        [Fact]
        public void FollowingEasesTowardThePlayerAndStaysInsideTheLevel()
        {
            using (var run = new GameRunner())
            {
                run.Frames(1);
                // The player starts near the left, so both axes sit at their lower clamp.
                Assert.Equal(new Vector2(405, -270), Game1.Camera.finalPosition);
                run.Place(1000, Floor);
                run.Frames(1);
                // One update covers 9.5% of the gap: 405 + 595 × 0.095 = 461.525.
                Assert.Equal(405 + (1000 - 405) * 0.095f, Game1.Camera.finalPosition.X, 2);
                run.Frames(100);
                // The player at 1000 is beyond the right limit, so the camera settles at the
                // clamp, 882.
                Assert.Equal(new Vector2(882, -270), Game1.Camera.finalPosition);
            }
        }

        [Fact]
        public void ZoomIsClampedTo250To600()
        {
            using (var run = new GameRunner())
            {
                Game1.Camera.Zoom = 100;
                // The setter clamps at once, so reading back 100 gives 250.
                Assert.Equal(250, Game1.Camera.Zoom);
                Game1.Camera.Zoom = 1000;
                run.Frames(1);
                Assert.Equal(600, Game1.Camera.finalZoom);
            }
        }

        [Fact]
        public void OverrideBlendsToAFixedPointAndBackOver20UpdatesEachWay()
        {
            using (var run = new GameRunner())
            {
                run.Place(700, Floor);
                run.Frames(100);
                Vector2 point = new Vector2(850, -255);
                for (int i = 0; i < 20; i++)
                {
                    Game1.Camera.Override(point, null);
                    run.Frames(1);
                }
                // Override must be called every update to hold, and after 20 calls the blend is
                // still short of the point.
                Assert.True(Game1.Camera.finalPosition.X < 850);
                Game1.Camera.Override(point, null);
                run.Frames(1);
                // The 21st call completes the blend exactly.
                Assert.Equal(point, Game1.Camera.finalPosition);

                run.Frames(10);
                Assert.InRange(Game1.Camera.finalPosition.X, 701, 849);
                // The twentieth update back is 5% of the way to the point, then following resumes.
                run.Frames(10);
                // With the player at 700, 5% of the way toward 850 gives 700 + 0.05 × 150 = 707.5.
                Assert.Equal(707.5f, Game1.Camera.finalPosition.X, 2);
            }
        }

        [Fact]
        public void AShakeOffsetsTheViewAlternatesAndDiesAway()
        {
            using (var run = new GameRunner())
            {
                Game1.Camera.Shake(new Vector2(3, 0), 10);
                run.Frames(1);
                // The offset has length 10 along the unit direction; the vector's own length of 3
                // does not set it.
                Assert.Equal(new Vector2(10, 0), Shake(Game1.Camera));
                run.Frames(1);
                // The next frame flips the sign and scales by 0.95: -(10 × 0.95) = -9.5.
                Assert.Equal(new Vector2(-9.5f, 0), Shake(Game1.Camera));
                run.Frames(200);
                // After 200 more frames, 10 × 0.95^201 is about 0.0003, well inside 0.02.
                Assert.InRange(Shake(Game1.Camera).Length(), 0, 0.02f);

                // A degradation outside 0..1 falls back to 0.95.
                Game1.Camera.Shake(new Vector2(0, 1), 10, 1.5f);
                run.Frames(2);
                Assert.Equal(-9.5f, Shake(Game1.Camera).Y, 3);
            }
        }

        [Fact]
        public void SnapMovesAtOnceAndTheTransformationCentresOnTheScreen()
        {
            using (var run = new GameRunner())
            {
                run.Player.startPosition = new Vector3(700, Floor, 0);
                run.Player.reallyKillPlayer();
                // A restart snaps finalPosition to the start point without easing or clamping.
                Assert.Equal(new Vector2(700, Floor), Game1.Camera.finalPosition);
                run.Frames(1);
                // The next update clamps Y to -270.
                Assert.Equal(new Vector2(700, -270), Game1.Camera.finalPosition);

                Vector2 centre = Vector2.Transform(Game1.Camera.finalPosition, Game1.Camera.getTransformation());
                // The transformation maps finalPosition to the middle of the 1280 by 720 screen.
                Assert.Equal(new Vector2(640, 360), centre);
                // At the normal zoom a world unit is one pixel.
                Vector2 right = Vector2.Transform(Game1.Camera.finalPosition + new Vector2(100, 0), Game1.Camera.getTransformation());
                Assert.Equal(new Vector2(740, 360), right);
            }
        }

        [Fact]
        public void ViewAreaCoversWhatTheCameraSeesWithThePaddings()
        {
            using (var run = new GameRunner())
            {
                run.Place(700, Floor);
                run.Frames(30);
                MyCamera camera = Game1.Camera;
                Rectangle area = camera.ViewArea;
                Viewport viewport = run.Game.GraphicsDevice.Viewport;
                // The padded area's corners, moved in by the paddings, are the screen's corners.
                Vector3 lowerLeft = viewport.Project(new Vector3(area.Left + camera.HorizontalPadding, area.Top + camera.VerticalPadding, 0), camera.ProjectionMatrix, camera.ViewMatrix, Matrix.Identity);
                Vector3 upperRight = viewport.Project(new Vector3(area.Right - camera.HorizontalPadding, area.Bottom - camera.VerticalPadding, 0), camera.ProjectionMatrix, camera.ViewMatrix, Matrix.Identity);
                Assert.InRange(lowerLeft.X, -2, 2);
                Assert.InRange(lowerLeft.Y, 718, 722);
                Assert.InRange(upperRight.X, 1278, 1282);
                Assert.InRange(upperRight.Y, -2, 2);
            }
        }

        [Fact]
        public void TheConstructorRefusesAZeroScreenAndANearPlaneBelowOneTenth()
        {
            // Assert.Throws demands exactly System.Exception, so a derived type such as
            // ArgumentException would fail these.
            Assert.Throws<Exception>(() => new MyCamera(45, 1280, 0, 1, 1000, null));
            Assert.Throws<Exception>(() => new MyCamera(45, 0, 720, 1, 1000, null));
            Assert.Throws<Exception>(() => new MyCamera(45, 1280, 720, 0.05f, 1000, null));
        }
    }
}
