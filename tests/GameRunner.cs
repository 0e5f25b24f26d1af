using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarPlatformer.Tests
{
    /// <summary>
    /// Starts the real Game1 with a virtual Xbox pad attached through SDL, and steps it frame by
    /// frame as MonoGame's own run loop does: SDL's events first, then one tick.
    /// </summary>
    public sealed class GameRunner : IDisposable
    {
        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtualEx(ref VirtualJoystickDesc desc);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int deviceIndex);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        [StructLayout(LayoutKind.Sequential)]
        struct VirtualJoystickDesc
        {
            public ushort version, type, naxes, nbuttons, nhats, vendorId, productId, padding;
            public uint buttonMask, axisMask;
            public IntPtr name, userdata, update, setPlayerIndex, rumble, rumbleTriggers, setLed, sendEffect;
        }

        delegate int RumbleCallback(IntPtr userdata, ushort low, ushort high);
        static readonly RumbleCallback onRumble = (userdata, low, high) =>
        {
            Rumble = new Vector2(low, high) / 65535f;
            return 0;
        };

        /// <summary>The strength of the pad's two motors, as the game last set them.</summary>
        public static Vector2 Rumble;

        // A virtual game controller maps its buttons in SDL's order: A first, the D-pad last.
        public const int A = 0, DPadLeft = 13;
        const int LeftStickX = 0;

        public readonly Game1 Game;
        public readonly string Home;
        readonly int padIndex;
        readonly IntPtr pad;
        readonly object platform;
        readonly MethodInfo pumpEvents;

        public GameRunner(string home = null)
        {
            Home = home ?? Directory.CreateTempSubdirectory("avatarplatformer").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            Game = new Game1();
            Rumble = Vector2.Zero;
            var desc = new VirtualJoystickDesc { version = 1, type = 1, naxes = 6, nbuttons = 15, rumble = Marshal.GetFunctionPointerForDelegate(onRumble) };
            padIndex = SDL_JoystickAttachVirtualEx(ref desc);
            pad = SDL_JoystickOpen(padIndex);
            platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            pumpEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            // One update for each tick, each of the target's length, however slow this machine is.
            Game.MaxElapsedTime = Game.TargetElapsedTime;
            Game.RunOneFrame();
        }

        public Player Player { get { return Game.player; } }

        /// <summary>A home whose save file holds the given highest level.</summary>
        public static string HomeWithSave(int highestLevel)
        {
            string home = Directory.CreateTempSubdirectory("avatarplatformer").FullName;
            string folder = Directory.CreateDirectory(Path.Combine(home, "SavedGames", "ADB Save Data")).FullName;
            using (Stream stream = File.Create(Path.Combine(folder, "savegame.sav")))
                new XmlSerializer(typeof(SaveGame.GameData)).Serialize(stream, new SaveGame.GameData { highestLevel = highestLevel });
            return home;
        }

        public void Button(int button, bool down)
        {
            SDL_JoystickSetVirtualButton(pad, button, (byte)(down ? 1 : 0));
        }

        public void Stick(float x)
        {
            SDL_JoystickSetVirtualAxis(pad, LeftStickX, (short)(x * 32767));
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                pumpEvents.Invoke(platform, null);
                Game.Tick();
            }
        }

        /// <summary>A fresh press of A: down for one frame, then up for one.</summary>
        public void Jump()
        {
            Button(A, true);
            Frames(1);
            Button(A, false);
            Frames(1);
        }

        /// <summary>Runs right from the given point on the floor until a hazard faints the player.</summary>
        public void RunIntoHazard(float x)
        {
            Place(x, -416);
            Stick(1);
            for (int i = 0; i < 20 && Player.faintTimer == 0; i++)
                Frames(1);
        }

        /// <summary>Puts the player at rest with the feet at the given point.</summary>
        public void Place(float x, float y)
        {
            Player.position = new Vector3(x, y, 0);
            Player.velocity = Vector3.Zero;
        }

        /// <summary>The names of the cues that the audio engine is playing.</summary>
        public List<string> PlayingCues()
        {
            object engine = typeof(Game1).GetField("audioEngine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            var cues = (List<Cue>)typeof(AudioEngine).GetField("ActiveCues", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine);
            return cues.Select(cue => cue.Name).ToList();
        }

        public void Dispose()
        {
            SDL_JoystickClose(pad);
            SDL_JoystickDetachVirtual(padIndex);
            pumpEvents.Invoke(platform, null);
            Game.Dispose();
            // Disposing a game shuts OpenAL down but leaves MonoGame believing it is up, which
            // would leave the next test's game without sound.
            FieldInfo soundState = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            soundState.SetValue(null, Enum.ToObject(soundState.FieldType, 0));
        }
    }
}
