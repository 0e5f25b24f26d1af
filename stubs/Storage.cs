// Stand-in for XNA's Microsoft.Xna.Framework.Storage, which MonoGame lacks. There is no device
// selector: the one device is this machine, and a container is a folder under the user's home.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private static readonly StorageDevice local = new StorageDevice();

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return new CompletedAsyncResult(local, callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedAsyncResult)result).Result;
        }

        /// <summary>
        /// Always true in this stub, whereas XNA's StorageDevice reports whether the device is
        /// still attached.
        /// </summary>
        public bool IsConnected { get { return true; } }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "SavedGames", displayName);
            Directory.CreateDirectory(folder);
            return new CompletedAsyncResult(new StorageContainer(folder), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedAsyncResult)result).Result;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(folder, file));
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(Path.Combine(folder, file), fileMode);
        }

        public void Dispose()
        {
        }
    }
}
