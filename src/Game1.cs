using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarPlatformer
{
    /// <summary>
    /// The game: holds the level, the sounds and the state that Player and MyCamera read, and runs
    /// them each frame.
    /// </summary>
    public class Game1 : Game
    {
        public static MyCamera Camera;
        public static PlayerIndex ControllingPlayer = PlayerIndex.One;

        GraphicsDeviceManager graphics;
        AudioEngine audioEngine;
        WaveBank waveBank;
        public SoundBank soundBank;
        public Player player;
        SaveGame saveGame;
        /// <summary>
        /// The levels are Content/Levels/1.txt to LevelCount.txt, played in order.
        /// </summary>
        const int LevelCount = 2;
        public int level;
        /// <summary>
        /// Tile numbers, indexed [row, column] with row 0 at the top.
        /// </summary>
        public int[,] levelArray;
        public int highestLevel = 1;
        public float lmotor, rmotor;
        public string gameState = "level";
        public float winningcounter;
        public MovingPlatform[] movingplatforms = new MovingPlatform[10];
        public Faller[] faller = new Faller[10];
        public Saw[] saws = new Saw[10];
        public Saw[] sawsone = new Saw[10];

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            audioEngine = new AudioEngine("Content/Audio/Audio.xgs");
            waveBank = new WaveBank(audioEngine, "Content/Audio/Waves.xwb");
            soundBank = new SoundBank(audioEngine, "Content/Audio/Sounds.xsb");

            saveGame = new SaveGame(this);
            saveGame.Load();
            level = highestLevel;
            Vector3 start = LoadLevel(level);
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            Camera = new MyCamera(45, pp.BackBufferWidth, pp.BackBufferHeight, 1, 1000, this);
            player = new Player(this);
            player.startPosition = start;
            player.reallyKillPlayer();
            // Replaces the constructor's random avatar with the signed-in gamer's.
            player.RefreshAvatarModel();
        }

        /// <summary>
        /// Reads Content/Levels/N.txt into levelArray and returns the player's start: the bottom
        /// centre of the cell marked 90. Cells 91 to 94 place a moving platform, a faller, an
        /// orbiting saw and a fixed saw there, replacing the last level's. All these cells become
        /// empty.
        /// </summary>
        Vector3 LoadLevel(int number)
        {
            List<int[]> rows = new List<int[]>();
            using (StreamReader reader = new StreamReader(TitleContainer.OpenStream("Content/Levels/" + number + ".txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                        rows.Add(Array.ConvertAll(line.Split(','), int.Parse));
                }
            }
            for (int i = 0; i < 10; i++)
            {
                movingplatforms[i] = new MovingPlatform();
                faller[i] = new Faller();
                saws[i] = new Saw();
                sawsone[i] = new Saw();
            }
            Vector3 start = Vector3.Zero;
            levelArray = new int[rows.Count, rows[0].Length];
            for (int row = 0; row < rows.Count; row++)
            {
                for (int column = 0; column < rows[0].Length; column++)
                {
                    levelArray[row, column] = rows[row][column];
                    Vector3 cell = new Vector3(column * 32, -row * 32, 0);
                    switch (levelArray[row, column])
                    {
                        case 90:
                            start = cell + new Vector3(16, 0, 0);
                            break;
                        case 91:
                            MovingPlatform platform = Array.Find(movingplatforms, p => !p.alive);
                            platform.alive = true;
                            platform.position = platform.baseposition = cell;
                            platform.velocity = new Vector3(2, 0, 0);
                            break;
                        case 92:
                            Faller block = Array.Find(faller, f => !f.alive);
                            block.alive = true;
                            block.newposition = cell;
                            break;
                        case 93:
                            Saw orbiting = Array.Find(saws, s => !s.alive);
                            orbiting.alive = true;
                            orbiting.baseposition = cell;
                            break;
                        case 94:
                            Saw fixedSaw = Array.Find(sawsone, s => !s.alive);
                            fixedSaw.alive = true;
                            fixedSaw.position = cell;
                            break;
                        default:
                            continue;
                    }
                    levelArray[row, column] = 0;
                }
            }
            return start;
        }

        protected override void Update(GameTime gameTime)
        {
            audioEngine.Update();
            UpdateLevelObjects();
            if (gameState == "winning")
            {
                winningcounter -= gameTime.ElapsedGameTime.Milliseconds;
                if (winningcounter <= 0)
                {
                    level = level % LevelCount + 1;
                    highestLevel = Math.Max(highestLevel, level);
                    saveGame.Save();
                    player.startPosition = LoadLevel(level);
                    player.reallyKillPlayer();
                    gameState = "level";
                }
            }
            player.customUpdate(gameTime);
            Camera.customUpdate(new Vector2(player.position.X, player.position.Y));
            // Player sets the motors for a pulse; they die away over a few frames.
            GamePad.SetVibration(ControllingPlayer, lmotor, rmotor);
            lmotor = Math.Max(0, lmotor - 0.05f);
            rmotor = Math.Max(0, rmotor - 0.05f);
            base.Update(gameTime);
        }

        /// <summary>
        /// Platforms move back and forth over 128 units, a touched faller counts down from 40 and
        /// at 1 falls out of the level, and orbiting saws turn.
        /// </summary>
        void UpdateLevelObjects()
        {
            for (int i = 0; i < 10; i++)
            {
                MovingPlatform platform = movingplatforms[i];
                if (platform.alive)
                {
                    // Turns before the step, so the velocity that Player adds to a rider is the
                    // one the platform moved by.
                    float next = platform.position.X + platform.velocity.X;
                    if (next > platform.baseposition.X + 128 || next < platform.baseposition.X)
                        platform.velocity = -platform.velocity;
                    platform.position += platform.velocity;
                }
                if (faller[i].alive && faller[i].state > 1)
                    faller[i].state--;
                else if (faller[i].alive && faller[i].state == 1)
                {
                    faller[i].newposition.Y -= 8;
                    if (faller[i].newposition.Y < -levelArray.GetLength(0) * 32)
                        faller[i].alive = false;
                }
                if (saws[i].alive)
                    saws[i].baserotation += 0.05f;
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);
            player.customDraw();
            base.Draw(gameTime);
        }
    }
}
