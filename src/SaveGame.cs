/*
 * Stores the game's highest reached level as XML in a storage container and reads it back. Save
 * and Load reuse the cached storageDevice when it is connected; otherwise they open the device
 * selector, and FindStorageDevice sends the chosen device to doSave or doLoad based on the request
 * string passed along. Save copies game.highestLevel into gameData before writing. doLoad writes
 * the read value straight into game.highestLevel. Any exception inside doSave or doLoad is caught
 * and ignored.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace AvatarPlatformer
{
    public class SaveGame
    {
        /// <summary>
        /// The XML shape of the save file; XmlSerializer writes its public highestLevel field.
        /// </summary>
        public struct GameData
        {
            public int highestLevel;
        }
        

        Game1 game;

        /// <summary>
        /// Waits on the handle so the Begin/End pair behaves as one blocking call that returns an
        /// open container.
        /// </summary>
        static private StorageContainer OpenContainer(StorageDevice storageDevice, string saveGameName)
        {
            IAsyncResult asyncResult;
            StorageContainer container;

            // Start opening the container.
            asyncResult = storageDevice.BeginOpenContainer(saveGameName, null, null);
            

            // Wait for the WaitHandle to signal.
            asyncResult.AsyncWaitHandle.WaitOne();

            // Get the container.
            container = storageDevice.EndOpenContainer(asyncResult);

            // Close the wait handle.
            asyncResult.AsyncWaitHandle.Close();
            
            return container;
        }

        StorageDevice storageDevice;

        void FindStorageDevice(IAsyncResult result)
        {
            // The result is cached, so later Save and Load calls skip the selector while this
            // device stays connected.
            storageDevice = StorageDevice.EndShowSelector(result);
            if (storageDevice != null)
            {
                // AsyncState is the string given to BeginShowSelector, which tells whether this
                // selection was for a save or a load.
                if (result.AsyncState.Equals("saveRequest"))
                {
                    doSave(storageDevice);
                }
                else if (result.AsyncState.Equals("loadRequest"))
                {
                    doLoad(storageDevice);
                }
            }
        }
        /// <summary>
        /// gameData is refreshed first, so a save that waits on the selector still writes the
        /// current level.
        /// </summary>
        public void Save()
        {
            //Update save data with anything that needs to be updated
            gameData.highestLevel = game.highestLevel;
            //Save data
            if (storageDevice == null || !storageDevice.IsConnected)
            {
                // While the Guide is showing, no selector is opened and this request does nothing.
                if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
                {
                    // Search for a device.
                    StorageDevice.BeginShowSelector(
                        new AsyncCallback(FindStorageDevice), "saveRequest");
                }
            }
            else
            {
                doSave(storageDevice);
            }
        }

        void doSave(StorageDevice storageDevice)
        {
            if (storageDevice == null || !storageDevice.IsConnected)
                return;
            // Deleting the old file first means each save writes one fresh GameData.
            try
            {
                using StorageContainer container = OpenContainer(storageDevice,"ADB Save Data");
                // Create the file.
                const string filename = "savegame.sav";

                // Delete it so that we start with an empty file. IE destroy all old data
                if (container.FileExists(filename))
                    container.DeleteFile(filename);

                using System.IO.Stream stream = container.CreateFile(filename);

                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(GameData));
                serializer.Serialize(stream, gameData);
                stream.Close();
                container.Dispose();
            }
            catch { }
        }

        public void Load()
        {
            if (storageDevice == null || !storageDevice.IsConnected)
            {
                if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
                {
                    // Search for a device.
                    StorageDevice.BeginShowSelector(
                        new AsyncCallback(FindStorageDevice), "loadRequest");
                }
            }
            else
            {
                doLoad(storageDevice);
            }
        }
        /// <summary>
        /// A missing file counts as a new player, so highestLevel starts at 1. A load does not
        /// update gameData; the next Save copies the value back from game.
        /// </summary>
        void doLoad(StorageDevice storageDevice)
        {
            if (storageDevice == null || !storageDevice.IsConnected)
                return;
            try
            {
                using StorageContainer container = OpenContainer(storageDevice, "ADB Save Data");
                // Create the file.
                const string filename = "savegame.sav";

                //If the file doesn't exist, meh, will need to make a new one soon
                if (!container.FileExists(filename))
                {
                    container.Dispose();
                    game.highestLevel = 1;
                    return;
                }

                using System.IO.Stream stream = container.OpenFile(filename, System.IO.FileMode.Open);

                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(GameData));
                GameData data = (GameData)serializer.Deserialize(stream);
                stream.Close();
                container.Dispose();

                game.highestLevel = data.highestLevel;
            }
            catch { }
        }

        public SaveGame(Game1 game)
        {
            this.game = game;
        }

        /// <summary>
        /// Snapshot that doSave serializes, filled from game by Save.
        /// </summary>
        public GameData gameData;
    }
}
