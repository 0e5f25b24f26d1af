using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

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
            for (int i = 0; i < 10; i++)
            {
                movingplatforms[i] = new MovingPlatform();
                faller[i] = new Faller();
                saws[i] = new Saw();
                sawsone[i] = new Saw();
            }
        }

        protected override void LoadContent()
        {
            audioEngine = new AudioEngine("Content/Audio/Audio.xgs");
            waveBank = new WaveBank(audioEngine, "Content/Audio/Waves.xwb");
            soundBank = new SoundBank(audioEngine, "Content/Audio/Sounds.xsb");

            Vector3 start = LoadLevel(1);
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
        /// centre of the cell marked 90, which becomes empty.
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
            Vector3 start = Vector3.Zero;
            levelArray = new int[rows.Count, rows[0].Length];
            for (int row = 0; row < rows.Count; row++)
            {
                for (int column = 0; column < rows[0].Length; column++)
                {
                    levelArray[row, column] = rows[row][column];
                    if (levelArray[row, column] == 90)
                    {
                        levelArray[row, column] = 0;
                        start = new Vector3(column * 32 + 16, -row * 32, 0);
                    }
                }
            }
            return start;
        }

        protected override void Update(GameTime gameTime)
        {
            audioEngine.Update();
            player.customUpdate(gameTime);
            Camera.customUpdate(new Vector2(player.position.X, player.position.Y));
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);
            player.customDraw();
            base.Draw(gameTime);
        }
    }
}
