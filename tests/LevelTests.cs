/*
 * Plays levels 1 and 2 through GameRunner and checks the level objects that Game1 and Player
 * handle. Riding and being pushed by a moving platform, triggering a faller, fainting on either
 * kind of saw, winning at the door and saving, starting from a save, and the pad's rumble are each
 * run for a set number of frames. Most of them open level 2 by writing a save with highest level 2
 * first, since level 1 holds no platforms, fallers or saws.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvatarPlatformer.Tests
{
    /// <summary>
    /// Level objects, winning and progress. Level 2 has a moving platform in row 11, column 6, a
    /// faller in row 11, column 16, an orbiting saw in row 6, column 24 and a fixed saw in row 13,
    /// column 30; both levels have the door in row 13, column 37.
    /// </summary>
    public class LevelTests
    {
        /// <summary>
        /// The feet's Y on the floor of row 13: -13 × 32.
        /// </summary>
        const float Floor = -416;

        [Fact]
        public void AMovingPlatformCarriesItsRiderAndItsSidePushesThePlayerAway()
        {
            using (var run = new GameRunner(GameRunner.HomeWithSave(2)))
            {
                MovingPlatform platform = run.Game.movingplatforms[0];
                Assert.True(platform.alive);
                // Eight units above the platform's top, which is position.Y + 32, so the player
                // drops onto it.
                run.Place(platform.position.X + 32, platform.position.Y + 40);
                run.Frames(2);
                float offset = run.Player.position.X - platform.position.X;
                run.Frames(80);
                Assert.Equal(platform.position.Y + 32, run.Player.position.Y);
                // The rider's offset from the platform stays fixed because the platform's velocity
                // is added to the rider each frame.
                Assert.Equal(offset, run.Player.position.X - platform.position.X, 3);
                // The platform was placed at column 6, X 192, and travels at most 128 to the
                // right, to 320.
                Assert.InRange(platform.position.X, 192, 320);

                // Beside the platform's next position, too far left to land on it.
                run.Place(platform.position.X + platform.velocity.X - 9, platform.position.Y - 20);
                run.Frames(1);
                // The side contact sets the player's X to 20 left of the platform's left edge.
                Assert.Equal(platform.position.X - 20, run.Player.position.X);
            }
        }

        [Fact]
        public void LandingOnAFallerTriggersItAndItFallsAwayFromUnderThePlayer()
        {
            using (var run = new GameRunner(GameRunner.HomeWithSave(2)))
            {
                Faller block = run.Game.faller[0];
                // Sixty units above the block's top, centred on its 32-wide cell.
                run.Place(block.newposition.X + 16, block.newposition.Y + 60);
                run.Frames(5);
                Assert.Equal(block.newposition.Y + 32, run.Player.position.Y);
                // Landing sets state to 40, which counts down by one each frame.
                Assert.InRange(block.state, 2, 40);
                run.Frames(40);
                // At state 1 the block has started dropping 8 units a frame below its start at row
                // 11, Y -352.
                Assert.Equal(1, block.state);
                Assert.True(block.newposition.Y < -352);
                run.Frames(20);
                // With the block gone, the player falls to the floor beneath.
                Assert.Equal(Floor, run.Player.position.Y);
                // The block is removed once it drops below the level's bottom edge.
                Assert.False(block.alive);
            }
        }

        [Fact]
        public void AnOrbitingSawAndAFixedSawEachFaintThePlayer()
        {
            using (var run = new GameRunner(GameRunner.HomeWithSave(2)))
            {
                Saw orbiting = run.Game.saws[0];
                float rotation = orbiting.baserotation;
                run.Frames(10);
                Assert.True(orbiting.baserotation > rotation);
                // The saw orbits 90 units from its base, so each 0.05 step of rotation moves it
                // about 4.5 units, which is small enough to still hit the player one frame later.
                Vector2 centre = new Vector2(orbiting.baseposition.X, orbiting.baseposition.Y) + new Vector2((float)Math.Cos(orbiting.baserotation), (float)Math.Sin(orbiting.baserotation)) * 90;
                run.Place(centre.X + 16, centre.Y);
                run.Frames(1);
                Assert.True(run.Player.faintTimer > 0);

                run.Frames(60);
                // The faint has run out within 60 frames.
                Assert.Equal(0, run.Player.faintTimer);
                // Starts 40 units left of the fixed saw and runs right until it faints the player.
                run.RunIntoHazard(run.Game.sawsone[0].position.X - 40);
                Assert.True(run.Player.faintTimer > 0);
            }
        }

        [Fact]
        public void TheDoorWinsTheLevelAndTheNextStartsAndIsSaved()
        {
            using (var run = new GameRunner())
            {
                Assert.Equal(1, run.Game.level);
                // 37 × 32 - 10 = 1174, ten units short of the door column's left edge at 1184.
                run.Place(37 * 32 - 10, Floor);
                run.Stick(1);
                for (int i = 0; i < 10 && run.Game.gameState == "level"; i++)
                    run.Frames(1);
                Assert.Equal("winning", run.Game.gameState);
                Assert.Contains("door", run.PlayingCues());
                Assert.Equal(AnimationType.Winning, run.Player.CurrentAnimation);
                run.Stick(0);
                run.Frames(110);
                Assert.Equal("winning", run.Game.gameState);
                // The winning countdown ends between 110 and 130 frames after the win.
                run.Frames(20);
                Assert.Equal("level", run.Game.gameState);
                // 1 % 2 + 1 = 2; from level 2 the same formula wraps back to 1.
                Assert.Equal(2, run.Game.level);
                Assert.Equal(2, run.Game.highestLevel);
                Assert.True(run.Game.movingplatforms[0].alive);
                // The player restarts at level 2's start point.
                Assert.Equal(run.Player.startPosition.X, run.Player.position.X);
                string save = File.ReadAllText(Path.Combine(run.Home, "SavedGames", "ADB Save Data", "savegame.sav"));
                // XmlSerializer writes the field as an element of that name.
                Assert.Contains("<highestLevel>2</highestLevel>", save);
            }
        }

        [Fact]
        public void AGameOpensAtTheSavedLevelOrAtLevel1WithoutASave()
        {
            using (var run = new GameRunner(GameRunner.HomeWithSave(2)))
            {
                Assert.Equal(2, run.Game.level);
                Assert.True(run.Game.faller[0].alive);
            }
            using (var run = new GameRunner())
            {
                Assert.Equal(1, run.Game.level);
                Assert.Equal(1, run.Game.highestLevel);
                // Level 1 places no faller, so the slot stays dead.
                Assert.False(run.Game.faller[0].alive);
            }
            // A corrupt save opens level 1 and leaves the file closed for the next save.
            string home = GameRunner.HomeWithSave(2);
            string file = Path.Combine(home, "SavedGames", "ADB Save Data", "savegame.sav");
            // An unclosed root element makes the XML unreadable.
            File.WriteAllText(file, "<GameData>");
            using (var run = new GameRunner(home))
            {
                Assert.Equal(1, run.Game.level);
                // FileShare.None throws if any handle is still open, so this passing shows that
                // the failed load closed its stream.
                File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            }
        }

        [Fact]
        public void AFaintRumblesThePadAndTheRumbleStops()
        {
            using (var run = new GameRunner())
            {
                run.RunIntoHazard(430);
                run.Frames(1);
                // Both motors are set to the same strength, between 0.2 and 0.34.
                Assert.InRange(GameRunner.Rumble.X, 0.2f, 0.34f);
                Assert.Equal(GameRunner.Rumble.X, GameRunner.Rumble.Y);
                run.Frames(10);
                // Game1 lowers each motor by 0.05 a frame, so even 0.34 reaches zero within 7
                // frames.
                Assert.Equal(Vector2.Zero, GameRunner.Rumble);
            }
        }
    }
}
