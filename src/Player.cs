/*
 * Drives one avatar-based platformer character. Each frame, customUpdate reads the gamepad and
 * applies friction, gravity and velocity. It then resolves collisions with the game's tile grid,
 * moving platforms, fallers and saws, handles ground, slope, wall and double jumps, and picks an
 * animation clip. customDraw then places the avatar from the position, facing, clip offset and
 * bone poses that customUpdate left, and it draws nothing before the first update. Hazards call
 * KillPlayer to start a faint timer; when customUpdate counts that timer out, reallyKillPlayer
 * respawns at startPosition. World Y points up, tile row r spans Y from -32r to -32r+32, and
 * position is the feet point of a 20 by 60 box.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

using CustomAvatarAnimation;

namespace AvatarPlatformer
{
    /// <summary>
    /// Keeps its physics state in public fields, so other code can set position, startPosition and
    /// velocity directly.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// velocity.Y is upward lift that decays by 0.5 per frame, not a true vertical speed;
        /// gravity is subtracted from position directly in customUpdate.
        /// </summary>
        public Vector3 position, startPosition, velocity;
        public Model model;
        public Vector3 dimensions;
        Game1 game;
        public AvatarRenderer AvatarModel;
        public AvatarAnimation AvatarAnimation;
        private AvatarDescription avatarDescription;
        /// <summary>
        /// Yaw in degrees for the model: 270 while input points right (+X), 90 while it points
        /// left.
        /// </summary>
        private float leftRight = 270;
        /// <summary>
        /// Refilled by any ground, slope, platform, faller or wall contact and spent by one mid-air
        /// jump.
        /// </summary>
        bool doublejump;
        public float walltimer = 0;
        public bool sliding;
        /// <summary>
        /// Rebuilt from scratch by the collision passes of each customUpdate.
        /// </summary>
        private bool onGround;
        /// <summary>
        /// Bone poses from the active clip; null until the first customUpdate, and customDraw skips
        /// drawing while it is null.
        /// </summary>
        IList<Matrix> currentBoneTransforms = null;
        
        GamePadState gamePadState;
        /// <summary>
        /// State saved at the end of the previous customUpdate; comparing it with the current state
        /// turns a held A button into one jump per press.
        /// </summary>
        public GamePadState previousGamePadState;
        /// <summary>
        /// Milliseconds left in a faint; zero means alive, and any nonzero value blocks input and
        /// jumps.
        /// </summary>
        public float faintTimer = 0;
        AnimationType currentAnimation;
        /// <summary>
        /// Clip players indexed by casting AnimationType to int, filled in customLoadContent.
        /// </summary>
        CustomAvatarAnimationPlayer[] customAnimations
            = new CustomAvatarAnimationPlayer[8];
        private bool Running;
        AvatarExpression customExpression = new AvatarExpression();
        public const float WEIGHT = 2;
        public const float JUMP_POWER = 27;
        public const float SLIDE_TIME = 450;
        public const float SHOVE_TIME = 350;
        public const float FAINT_TIME = 750;
        public const int MOVE_SPEED = 4;
        public const int TERMINAL_VELOCITY = 11;
        /// <summary>
        /// Drawing offset chosen per clip by customUpdate and added to position in customDraw.
        /// </summary>
        Vector3 animAdjVector = new Vector3(0, 0, 0);
        /// <summary>
        /// Read at the start of the next customUpdate to slow the fall before it is cleared and
        /// rebuilt.
        /// </summary>
        public bool onwall;
        /// <summary>
        /// Uses the avatar of the gamer signed in on Game1.ControllingPlayer, or a random one when
        /// nobody is signed in there.
        /// </summary>
        public void RefreshAvatarModel()
        {
            SignedInGamer gamer = Gamer.SignedInGamers[Game1.ControllingPlayer];

            if (gamer != null)
                LoadAvatar(gamer);
            else
                LoadRandomAvatar();
        }
        /// <summary>
        /// Drops the current renderer at once and requests the description asynchronously; until
        /// LoadAvatarDescription runs, AvatarModel stays null.
        /// </summary>
        private void LoadAvatar(Gamer gamer)
        {
            UnloadAvatar();
            AvatarDescription.BeginGetFromGamer(gamer, LoadAvatarDescription, null);
        }
        /// <summary>
        /// Completion callback for BeginGetFromGamer; an invalid description falls back to a random
        /// avatar, so a renderer is assigned either way.
        /// </summary>
        private void LoadAvatarDescription(IAsyncResult result)
        {
            avatarDescription = AvatarDescription.EndGetFromGamer(result);

            if (avatarDescription.IsValid)
                AvatarModel = new AvatarRenderer(avatarDescription);
            else
                LoadRandomAvatar();
        }
        private void LoadRandomAvatar()
        {
            UnloadAvatar();
            avatarDescription = AvatarDescription.CreateRandom();
            AvatarModel = new AvatarRenderer(avatarDescription);
        }
        /// <summary>
        /// Disposes the renderer and nulls the field, so later calls and customDraw see that no
        /// model exists.
        /// </summary>
        private void UnloadAvatar()
        {
            if (AvatarModel != null)
            {
                AvatarModel.Dispose();
                AvatarModel = null;
            }
        }
        /// <summary>
        /// Starts with a random avatar so a model exists before any gamer avatar loads; game must
        /// be stored before customLoadContent because that method loads through game.Content.
        /// </summary>
        public Player(Game1 game)
        {
            avatarDescription = AvatarDescription.CreateRandom();

            AvatarModel = new AvatarRenderer(avatarDescription);
            AvatarAnimation = new AvatarAnimation((AvatarAnimationPreset)8);

            this.game = game;
            customLoadContent();
        }
        
        public AnimationType CurrentAnimation
        {
            get { return currentAnimation; }
            // Assigning restarts the clip at zero even when the value is unchanged. customUpdate
            // compares before assigning so a running clip is not restarted every frame, and it
            // uses a self-assignment to restart a clip that has ended.
            set
            {
                customAnimations[(int)value].CurrentPosition = TimeSpan.Zero;
                currentAnimation = value;
            }
        }
        private void customLoadContent()
        {
            // Each asset's keyframes go into a player at its AnimationType slot; asset names need
            // not match the type, e.g. spinjump backs Jump and Jump backs Fall.
            CustomAvatarAnimationData animationData = game.Content.Load<CustomAvatarAnimationData>("Animations/Run");
            customAnimations[(int)AnimationType.Run] = new CustomAvatarAnimationPlayer(
                animationData.Name,
                animationData.Length,
                animationData.Keyframes, null);

            animationData = game.Content.Load<CustomAvatarAnimationData>("Animations/spinjump");
            customAnimations[(int)AnimationType.Jump] = new CustomAvatarAnimationPlayer(
                animationData.Name,
                animationData.Length,
                animationData.Keyframes, null);

            animationData = game.Content.Load<CustomAvatarAnimationData>("Animations/sliding");
            customAnimations[(int)AnimationType.Slide] = new CustomAvatarAnimationPlayer(
                animationData.Name,
                animationData.Length,
                animationData.Keyframes, null);

            animationData = game.Content.Load<CustomAvatarAnimationData>("Animations/Jump");
            customAnimations[(int)AnimationType.Fall] = new CustomAvatarAnimationPlayer(
                animationData.Name,
                animationData.Length,
                animationData.Keyframes, null);

            animationData = game.Content.Load<CustomAvatarAnimationData>("Animations/Faint");
            customAnimations[(int)AnimationType.Die] = new CustomAvatarAnimationPlayer(
                animationData.Name,
                animationData.Length,
                animationData.Keyframes, null);

            animationData = game.Content.Load<CustomAvatarAnimationData>("Animations/Pull");
            customAnimations[(int)AnimationType.Shove] = new CustomAvatarAnimationPlayer(
                animationData.Name,
                animationData.Length,
                animationData.Keyframes, null);

            animationData = game.Content.Load<CustomAvatarAnimationData>("Animations/winning");
            customAnimations[(int)AnimationType.Winning] = new CustomAvatarAnimationPlayer(
                animationData.Name,
                animationData.Length,
                animationData.Keyframes, null);

            animationData = game.Content.Load<CustomAvatarAnimationData>("Animations/wallslide");
            customAnimations[(int)AnimationType.Wall] = new CustomAvatarAnimationPlayer(
                animationData.Name,
                animationData.Length,
                animationData.Keyframes, null);

            CurrentAnimation = AnimationType.Idle;
        }
        /// <summary>
        /// Order within a frame: friction, faint countdown, input, gravity, vertical tile pass,
        /// platform and faller support, then, in the level state only, horizontal movement with
        /// wall, exit, platform-side and saw checks, and last the double jump and clip choice.
        /// Floors are resolved before X moves, so the two axes are handled separately.
        /// </summary>
        public void customUpdate(GameTime gameTime)
        {
            // Friction pulls velocity.X toward zero by 0.5 per frame; velocity.Y decays only while
            // positive.
            if (velocity.X > 0) { velocity.X -= 0.5f; }
            if (velocity.X < 0) { velocity.X += 0.5f; }
            if (velocity.Y > 0) { velocity.Y -= 0.5f; }
            // Counts the faint down by this frame's milliseconds; when it runs out the player
            // respawns, and the timer is pinned at exactly 0 so the == 0 checks below pass again.
            if (faintTimer > 0)
            {
                faintTimer -= gameTime.ElapsedGameTime.Milliseconds;
                if (faintTimer <= 0)
                {
                    faintTimer = 0;
                    reallyKillPlayer();
                }
            }
            gamePadState = GamePad.GetState(Game1.ControllingPlayer);
            // sliding still holds last frame's slope result here, since it is cleared further
            // down; while fainting or sliding, input is ignored and velocity.X is zeroed.
            if (faintTimer == 0 && sliding == false)
            {
                if (gamePadState.ThumbSticks.Left.X > 0.0f || gamePadState.DPad.Right == ButtonState.Pressed)
                {
                    Running = true;
                    leftRight = 270;
                    // Input accelerates only while velocity.X is between -4 and 4. Because
                    // friction comes first, speed grows by a net 0.5 per frame (1, 1.5, 2, ...)
                    // and then moves between 4 and 4.5.
                    if (velocity.X < 4 && velocity.X > -4)
                    {
                        velocity.X += MOVE_SPEED * 0.25f;
                    }
                }
                else if (gamePadState.ThumbSticks.Left.X < 0.0f || gamePadState.DPad.Left == ButtonState.Pressed)
                {
                    Running = true;
                    leftRight = 90;

                    if (velocity.X > -4 && velocity.X < 4)
                    {
                        velocity.X -= MOVE_SPEED * 0.25f;
                    }
                }
                else
                {
                    Running = false;
                }
            }
            else
            {
                velocity.X = 0;
            }
            // Gravity is 9 units per frame, or 4 to 8 when on a wall last frame, depending on
            // velocity.Y; with velocity.Y at 0 a wall-bound player sinks only 4. The net step is
            // velocity.Y minus this drop, so a 20 jump off a wall-free spot keeps rising for 21
            // frames, until decay brings velocity.Y to 9.
            if (onwall && velocity.Y < MOVE_SPEED * 1.4f) { position.Y -= 4; }
            else if(onwall && velocity.Y < MOVE_SPEED * 1.65f){position.Y -= 5;}
            else if (onwall && velocity.Y < MOVE_SPEED * 1.9f){ position.Y -= 6; }
            else if (onwall && velocity.Y < MOVE_SPEED * 2.15f){ position.Y -= 7; }
            else if (onwall && velocity.Y < MOVE_SPEED * 2.4f) { position.Y -= 8; }
            else { position.Y -= (MOVE_SPEED * 2.25f); }
            position.Y += velocity.Y;
            onGround = false;
            onwall = false;
            // Player box: 20 wide centred on X, from the feet at position.Y up 60 units to the
            // head.
            Rectangle playerrect = new Rectangle((int)position.X - 10, (int)position.Y, 20, 60);
            int tileRows = game.levelArray.GetLength(0);
            int tileColumns = game.levelArray.GetLength(1);
            // Only a 6 by 6 block of tiles is scanned. The row is the negated (Y+48)/32, because
            // rows grow as Y falls; e.g. Y = -320 gives -272/32, which truncates to -8, so rows 8
            // to 13 are scanned, covering the box's Y range of -320 to -260. A positive result
            // means the player is above row 0, so scanning starts at row 0.
            int topleft_row = (((int)position.Y + 48) / 32);
            // Columns start 48 units left of X and are clamped at 0.
            int topleft_column = (((int)position.X - 48) / 32);
            if (topleft_row > 0) topleft_row = 0; else topleft_row *= -1;
            if (topleft_column < 0) topleft_column = 0;
            int lowerright_row = topleft_row + 6;
            int lowerright_column = topleft_column + 6;
            // The upper bounds are exclusive and clamped to the array size, so the window shrinks
            // at the level's far edges instead of indexing past them.
            if (lowerright_row > tileRows) lowerright_row = tileRows;
            if (lowerright_column > tileColumns) lowerright_column = tileColumns;
            // Cleared only after the input step has read last frame's value; the slope branches
            // set it again.
            sliding = false;
            for (int row = topleft_row; row < lowerright_row; row++)
            {
                for (int column = topleft_column; column < lowerright_column; column++)
                {
                    // Tile (row, column) covers X from 32 times column and Y from -32 times row,
                    // 32 units each way.
                    Rectangle tilerectangle = new Rectangle(column * 32, (-row * 32), 32, 32);
                    if (tilerectangle.Intersects(playerrect))
                    {
                        // Code 38 is a slope whose surface rises one unit per unit of X to the
                        // right. The feet go 10 above the tile's bottom plus the X offset into the
                        // tile; e.g. row 5, column 3, X 110 gives -160 + 10 + 14 = -136. Standing
                        // on it forces a leftward slide at -4, facing left, and a jump off it
                        // leaves with -6 sideways.
                        if (game.levelArray[row, column] == 38)
                        {
                            if (tilerectangle.Intersects(playerrect) && position.X < ((column + 1) * 32) - 5)
                            {
                                position.Y = (-row * 32) + 10 + position.X - (column * 32);
                                onGround = true;
                                doublejump = true;
                                velocity.X = -4;
                                sliding = true;
                                leftRight = 90;
                                if (gamePadState.Buttons.A == ButtonState.Pressed)
                                {
                                    if (previousGamePadState.Buttons.A == ButtonState.Released)
                                    {
                                        if (faintTimer < 1)
                                        {
                                            game.soundBank.PlayCue("jump1");
                                            velocity.Y = 20;
                                            velocity.X = -6;
                                        }
                                    }
                                }
                            }
                            // Rebuilt so later tiles in the same scan test the corrected position.
                            playerrect = new Rectangle((int)position.X - 10, (int)position.Y, 20, 60);
                        }
                        else if (game.levelArray[row, column] == 39)
                        {
                            // Code 39 mirrors 38: the surface rises to the left, so the slide and
                            // the slope jump push right.
                            if (tilerectangle.Intersects(playerrect) && position.X > (column * 32) + 5)
                            {
                                position.Y = (-row * 32) + 10 + ((column + 1) * 32) - position.X;
                                onGround = true;
                                doublejump = true;
                                velocity.X = 4;
                                sliding = true;
                                leftRight = 270;
                                if (gamePadState.Buttons.A == ButtonState.Pressed)
                                {
                                    if (previousGamePadState.Buttons.A == ButtonState.Released)
                                    {
                                        if (faintTimer < 1)
                                        {
                                            game.soundBank.PlayCue("jump1");
                                            velocity.Y = 20;
                                            velocity.X = 6;
                                        }
                                    }
                                }
                            }
                            playerrect = new Rectangle((int)position.X - 10, (int)position.Y, 20, 60);
                        }
                        else if (game.levelArray[row, column] == 49)
                        {
                            // Codes 49 and 48 act on the head: when rising faster than 7
                            // (MOVE_SPEED*1.75), the box top is put under a sloped underside and
                            // the lift is capped at 7.
                            if (tilerectangle.Intersects(playerrect) && position.X > (column * 32) + 5 && velocity.Y > MOVE_SPEED * 1.75f)
                            {
                                position.Y = (-row * 32) - 60 + position.X - (column * 32);
                                velocity.Y = MOVE_SPEED * 1.75f;
                            }
                            playerrect = new Rectangle((int)position.X - 10, (int)position.Y, 20, 60);
                        }
                        else if (game.levelArray[row, column] == 48)
                        {
                            if (tilerectangle.Intersects(playerrect) && position.X > (column * 32) + 5 && velocity.Y > MOVE_SPEED * 1.75f)
                            {
                            position.Y = (-row * 32) - 60 + ((column + 1) * 32) - position.X;
                            velocity.Y = MOVE_SPEED * 1.75f;
                            }
                            playerrect = new Rectangle((int)position.X - 10, (int)position.Y, 20, 60);
                        }
                        else if ((game.levelArray[row, column] > 0 && game.levelArray[row, column] < 6) || game.levelArray[row, column] == 21 || game.levelArray[row, column] == 22 || game.levelArray[row, column] == 23 || game.levelArray[row, column] == 24||game.levelArray[row, column] == 10)
                        {
                            // Solid blocks (1 to 5, 10, 21 to 24): feet above the tile's lower
                            // edge mean landing on its top. Otherwise the head is put just under
                            // the tile and upward lift is capped at 12 (WEIGHT*6).
                            if (position.Y > tilerectangle.Y)
                            {
                                onGround = true;
                                doublejump = true;
                                position.Y = (-row * 32) + 32;
                                // A ground jump needs A newly pressed this frame and no faint
                                // running; it sets 20 lift, which gravity and decay turn into an
                                // arc.
                                if (gamePadState.Buttons.A == ButtonState.Pressed)
                                {
                                    if (previousGamePadState.Buttons.A == ButtonState.Released)
                                    {
                                        if (faintTimer < 1)
                                        {
                                            game.soundBank.PlayCue("jump1");
                                            velocity.Y = 20;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                position.Y = (-row * 32) - 60;
                                if (velocity.Y > WEIGHT * 6)
                                {
                                    velocity.Y = WEIGHT * 6;
                                }
                            }
                        }
                        else if (game.levelArray[row, column] > 14 && game.levelArray[row, column] < 19)
                        {
                            // Codes 15 to 18 kill on any overlap; KillPlayer ignores repeats while
                            // a faint runs.
                            KillPlayer();
                        }
                        else if (game.levelArray[row, column] > 10 && game.levelArray[row, column] < 15)
                        {
                            // Codes 11 to 14 kill only inside a 12 by 12 box whose Y range runs
                            // from 10 below to 2 above the tile's lower edge.
                            tilerectangle = new Rectangle((column * 32) + 10, (-row * 32) - 10, 12, 12);
                            if (tilerectangle.Intersects(playerrect))
                            {
                                KillPlayer();
                            }
                        }
                    }
                    // Codes 41 and 42 are tested even when the tile itself is not touched, because
                    // their 44-wide hit boxes reach 22 units past the tile, to the right for 41
                    // and to the left for 42.
                    if (game.levelArray[row, column] == 41)
                    {
                        tilerectangle = new Rectangle((column * 32) + 10, (-row * 32) - 10, 44, 12);
                        if (tilerectangle.Intersects(playerrect))
                        {
                            KillPlayer();
                        }
                    }
                    if (game.levelArray[row, column] == 42)
                    {
                        tilerectangle = new Rectangle(-22 + (column * 32), (-row * 32) - 10, 44, 12);
                        if (tilerectangle.Intersects(playerrect))
                        {
                            KillPlayer();
                        }
                    }
                }
            }
            // Moving platforms use ten fixed slots. Each live one is a 64 by 32 box at its
            // position, and the X test keeps the player between 8 left of its left edge and its
            // right edge.
            for (int i = 0; i < 10; i++)
            {
                if(game.movingplatforms[i].alive)
                {
                    Rectangle platformrectangle = new Rectangle((int)game.movingplatforms[i].position.X, (int)game.movingplatforms[i].position.Y, 64, 32);
                    if (platformrectangle.Intersects(playerrect) && position.X > game.movingplatforms[i].position.X - 8 && position.X < game.movingplatforms[i].position.X + 64)
                    {
                        // Feet above the platform's lower edge mean standing: the feet go to its
                        // top, 32 above its position, and its velocity is added to position,
                        // carrying the player on both axes. Otherwise the head is held just below
                        // it.
                        if (position.Y > game.movingplatforms[i].position.Y)
                        {
                            onGround = true;
                            doublejump = true;
                            if (gamePadState.Buttons.A == ButtonState.Pressed)
                            {
                                if (previousGamePadState.Buttons.A == ButtonState.Released)
                                {
                                    if (faintTimer < 1)
                                    {
                                        game.soundBank.PlayCue("jump1");
                                        velocity.Y = 20;
                                    }
                                }
                            }
                            
                            position.Y = game.movingplatforms[i].position.Y + (MOVE_SPEED * 8);
                            position += game.movingplatforms[i].velocity;
                        }
                        else
                        {
                            position.Y = game.movingplatforms[i].position.Y - 60;
                        }
                    }
                }
            }
            // Rebuilt because the platform loop may have moved the player.
            playerrect = new Rectangle((int)position.X - 10, (int)position.Y, 20, 60);
            for (int i = 0; i < 10; i++)
            {
                // Fallers in state 1 are skipped. Landing needs the feet above the faller's Y and
                // velocity.Y under 9, the gravity step, so the player is not moving up. It shakes
                // the camera, sets both rumble motors and switches a state 0 faller to state 40.
                if (game.faller[i].alive && game.faller[i].state != 1)
                {
                    Rectangle fallerrectangle = new Rectangle((int)game.faller[i].newposition.X, (int)game.faller[i].newposition.Y, 32, 32);
                    if (fallerrectangle.Intersects(playerrect) && position.Y > game.faller[i].newposition.Y && velocity.Y <MOVE_SPEED*2.25f)
                    {
                        onGround = true;
                        doublejump = true;
                        
                        Game1.Camera.Shake(Vector2.Zero, 3);
                        game.lmotor = 0.14f;
                        game.rmotor = 0.14f;
                        if (game.faller[i].state == 0)
                        {
                            game.faller[i].state = 40;
                        }
                        if (gamePadState.Buttons.A == ButtonState.Pressed)
                        {
                            if (previousGamePadState.Buttons.A == ButtonState.Released)
                            {
                                if (faintTimer < 1)
                                {
                                    game.soundBank.PlayCue("jump1");
                                    velocity.Y = 20;
                                }
                            }
                        }
                        position.Y = game.faller[i].newposition.Y + MOVE_SPEED * 8;
                    }
                }
            }
            // Sideways movement and the wall, exit, platform-side and saw checks run only in the
            // level state, so a winning player cannot move sideways. The tile window computed
            // before the vertical pass is reused here.
            if (game.gameState=="level")
            {
                position.X += velocity.X;
                playerrect = new Rectangle((int)position.X - 10, (int)position.Y, 20, 60);
                for (int row = topleft_row; row < lowerright_row; row++)
                {
                    for (int column = topleft_column; column < lowerright_column; column++)
                    {
                        // Only codes 1 to 5 and 10 act as walls; 21 to 24 block vertically but not
                        // sideways.
                        if ((game.levelArray[row, column] > 0 && game.levelArray[row, column] < 6)||game.levelArray[row, column]==10)
                        {
                            Rectangle tilerectangle = new Rectangle(column * 32, (-row * 32), 32, 32);
                            
                            if (tilerectangle.Intersects(playerrect))
                            {
                                onwall = true;
                                doublejump = true;
                                // The side is chosen by comparing X with the tile's left edge.
                                // From the right, the box is pushed to start at the tile's right
                                // edge (X = 32 times column + 42); from the left, it ends at the
                                // tile's left edge (X = 32 times column - 10). A wall jump, only
                                // in the air, gives 20 lift and 10 sideways, away from the wall.
                                if (position.X > tilerectangle.X)
                                {
                                    if (gamePadState.Buttons.A == ButtonState.Pressed)
                                    {
                                        if (previousGamePadState.Buttons.A == ButtonState.Released)
                                        {
                                            if (!onGround)
                                            {
                                                if (faintTimer < 1)
                                                {
                                                    game.soundBank.PlayCue("jump1");
                                                    velocity.Y = 20;
                                                    velocity.X = 10;
                                                }
                                            }
                                        }
                                    }
                                    position.X = (column * 32) + 42;
                                }
                                else
                                {
                                    if (gamePadState.Buttons.A == ButtonState.Pressed)
                                    {
                                        if (previousGamePadState.Buttons.A == ButtonState.Released)
                                        {
                                            if (!onGround)
                                            {
                                                if (faintTimer < 1)
                                                {
                                                    game.soundBank.PlayCue("jump1");
                                                    velocity.Y = 20;
                                                    velocity.X = -10;
                                                }
                                            }
                                        }
                                    }
                                    position.X = (column * 32) - 10;
                                }
                            }
                        }
                        else if(game.levelArray[row,column]==50)
                                {
                            // Code 50 is the exit: touching its 4 by 4 box sets gameState to
                            // winning and winningcounter to 2000. This pass stops running after
                            // that, so the door cue plays once.
                            Rectangle tilerectangle = new Rectangle((column * 32) + 14, (-row * 32), 4, 4);
                            if (tilerectangle.Intersects(playerrect))
                            {
                                game.gameState = "winning";
                                game.winningcounter = 2000;
                                if (game.winningcounter == 2000)
                                {
                                    game.soundBank.PlayCue("door");
                                }
                            }
                        }
                    }
                }
                playerrect = new Rectangle((int)position.X - 10, (int)position.Y, 20, 60);
                // Platform sides: only a 16-high band over the platform's upper half blocks
                // sideways, pushing the player to 74 right of its position or 20 left of it.
                for (int i = 0; i < 10; i++)
                {
                    if (game.movingplatforms[i].alive)
                    {
                        Rectangle platformrectangle = new Rectangle((int)game.movingplatforms[i].position.X, (int)game.movingplatforms[i].position.Y + (MOVE_SPEED * 4), 64, 16);
                        if (platformrectangle.Intersects(playerrect))
                        {
                            if (position.X > game.movingplatforms[i].position.X)
                            {
                                position.X = game.movingplatforms[i].position.X + 74;
                            }
                            else
                            {

                                position.X = game.movingplatforms[i].position.X - 20;
                            }
                        }
                    }
                }
                playerrect = new Rectangle((int)position.X - 10, (int)position.Y, 20, 60);
                for (int i = 0; i < 10; i++)
                {
                    if (game.saws[i].alive)
                    {
                        // A saw in saws circles baseposition at radius 90, at angle baserotation
                        // in radians, and its 52 by 52 hit box starts 10 units left of and below
                        // that point. sawsone saws use the same box at their own position. The
                        // loop stops after the first hit.
                        Vector2 sawcircle = new Vector2(game.saws[i].baseposition.X, game.saws[i].baseposition.Y) + new Vector2((float)Math.Cos(game.saws[i].baserotation), (float)Math.Sin(game.saws[i].baserotation)) * 90;
                        Rectangle tilerectangle = new Rectangle((int)sawcircle.X - 10, (int)sawcircle.Y - 10, 52, 52);
                        if (tilerectangle.Intersects(playerrect))
                        {
                            KillPlayer();
                            break;
                        }
                    }
                    if (game.sawsone[i].alive)
                    {
                        Rectangle tilerectangle = new Rectangle((int)game.sawsone[i].position.X - 10, (int)game.sawsone[i].position.Y - 10, 52, 52);
                        if (tilerectangle.Intersects(playerrect))
                        {
                            KillPlayer();
                            break;
                        }
                    }
                }
            }
            // Checked after every contact, so a ground or wall jump this frame, which leaves
            // onGround or onwall set, cannot also spend the double jump; it gives 18 lift.
            if (gamePadState.Buttons.A == ButtonState.Pressed)
            {
                if (previousGamePadState.Buttons.A == ButtonState.Released)
                {
                    if (!onGround && !onwall && doublejump)
                    {
                        if (game.gameState == "level")
                        {
                            if (faintTimer < 1)
                            {
                                doublejump = false;
                                game.soundBank.PlayCue("jump1");
                                velocity.Y = 18;
                            }
                        }
                    }
                }
            }
            // Clip priority: faint, then winning, then on ground (slide, run, idle), then on a
            // wall, then rising (velocity.Y above 5) as Jump, else Fall. Each branch also sets the
            // draw offset for its clip.
            bool cycleEnd = false;
            if (faintTimer > 0)
            {
                if (CurrentAnimation != AnimationType.Die)
                {
                    CurrentAnimation = AnimationType.Die;
                }
                animAdjVector = new Vector3(0, -MOVE_SPEED * 4, 0);
            }
            else if (game.gameState=="winning")
            {
                if (CurrentAnimation != AnimationType.Winning)
                {
                    CurrentAnimation = AnimationType.Winning;
                }
                animAdjVector = new Vector3(0, -MOVE_SPEED * 8, 0);
            }
            else
            {
                if (onGround)
                {
                    if (sliding)
                    {
                        if (CurrentAnimation != AnimationType.Slide)
                        {
                            CurrentAnimation = AnimationType.Slide;
                        }
                        animAdjVector = new Vector3(-MOVE_SPEED * 4, -MOVE_SPEED * 8, 0);
                    }
                    else if (Running)
                    {
                        if (CurrentAnimation != AnimationType.Run)
                        {
                            CurrentAnimation = AnimationType.Run;
                        }
                        animAdjVector = new Vector3(0, -MOVE_SPEED * 8, 0);
                    }
                    else
                    {
                        if (CurrentAnimation != AnimationType.Idle)
                        {
                            CurrentAnimation = AnimationType.Idle;
                        }
                        animAdjVector = new Vector3(0, -MOVE_SPEED * 8, 0);
                    }
                }
                else if (onwall)
                {
                    if (CurrentAnimation != AnimationType.Wall)
                    {
                        CurrentAnimation = AnimationType.Wall;
                    }
                    animAdjVector = new Vector3(0, -MOVE_SPEED * 9, 0);
                }
                else if (velocity.Y > 5)
                {
                    if (CurrentAnimation != AnimationType.Jump)
                    {
                        CurrentAnimation = AnimationType.Jump;
                    }
                    animAdjVector = new Vector3(0, -MOVE_SPEED * 2, 0);
                }
                else
                {
                    if (CurrentAnimation != AnimationType.Fall)
                    {
                        CurrentAnimation = AnimationType.Fall;
                    }
                    animAdjVector = new Vector3(0, -MOVE_SPEED * 2, 0);
                }
            }
            customAnimations[(int)CurrentAnimation].Update(
            gameTime.ElapsedGameTime, true);
            currentBoneTransforms = customAnimations[(int)CurrentAnimation].BoneTransforms;
            // A clip that has reached its end is assigned to itself, which restarts it through the
            // setter.
            if (customAnimations[(int)CurrentAnimation].CurrentPosition ==
                customAnimations[(int)CurrentAnimation].Length)
                cycleEnd = true;
            if (cycleEnd)
                CurrentAnimation = CurrentAnimation;
            // Must stay the last step: every jump test above compares against the previous frame,
            // and saving earlier would make this frame's press invisible to the later tests.
            previousGamePadState = gamePadState;
        }
        /// <summary>
        /// Builds the world matrix from the state customUpdate left: rotation by the facing, then
        /// scale, then translation to position plus the clip offset.
        /// </summary>
        public void customDraw()
        {
            // Between UnloadAvatar and the avatar's callback there is no model to draw.
            if (AvatarModel == null) { return; }
            float drawAlong = leftRight;
            // On a wall in the air, the avatar turns 180 degrees from its input facing.
            if (onwall&&!onGround) 
            { drawAlong +=180; }
            // Leftward slides shift the drawing 31 units right; customUpdate replaces
            // animAdjVector each frame, so the shift does not build up across updates.
            if (sliding&&drawAlong == 90) { animAdjVector += new Vector3(31, 0, 0); }
            int winsize = 40;
            int jump = 0;
            // Once winningcounter is below 1600 during the win, the avatar shrinks and rises: at
            // 800, the scale is 800/40 = 20, half the usual 40, and it is lifted (1600-800)/40 =
            // 20 units.
            if (game.gameState == "winning" && game.winningcounter < 1600)
            {
                winsize = (int)game.winningcounter / 40;
                jump = (1600 - (int)game.winningcounter) / 40;
            }
            AvatarModel.World = Matrix.CreateRotationY(
                MathHelper.ToRadians(drawAlong)) * Matrix.CreateScale(winsize) * Matrix.CreateTranslation(position + animAdjVector + new Vector3(0, jump, 0));
            AvatarModel.Projection = Game1.Camera.ProjectionMatrix;
            AvatarModel.View = Game1.Camera.ViewMatrix;

            if (currentBoneTransforms != null)
                AvatarModel.Draw(currentBoneTransforms, customExpression);
        }
        /// <summary>
        /// Starts a 750 ms faint with sound, camera shake and rumble only when no faint is running,
        /// so touching several hazards at once counts once; the respawn comes when customUpdate
        /// runs the timer out.
        /// </summary>
        public void KillPlayer()
        {
            if (faintTimer == 0)
            {
                faintTimer = FAINT_TIME;
                game.soundBank.PlayCue("death");
                Game1.Camera.Shake(Vector2.Zero, 6);
                game.lmotor = 0.34f;
                game.rmotor = 0.34f;
            }
        }
        /// <summary>
        /// Respawn: stops all motion, faces right, moves to startPosition and snaps the camera
        /// there.
        /// </summary>
        public void reallyKillPlayer()
        {
            velocity = Vector3.Zero;
            leftRight = 270;
            position = startPosition;
            Game1.Camera.Snap(new Vector2(position.X, position.Y));
            faintTimer = 0;
        }

        

    }
}
