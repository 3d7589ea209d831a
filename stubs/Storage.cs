// Stand-in for Microsoft.Xna.Framework.Storage (the Xbox storage device), which MonoGame does not have.
// A container is a real folder, named after the title the game passes, under the user's local
// application data folder (XDG_DATA_HOME on Linux); the game reads and writes its files there.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public bool IsConnected { get { return true; } }

        public StorageContainer OpenContainer(string titleName)
        {
            StorageContainer container = new StorageContainer();
            container.Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), titleName);
            Directory.CreateDirectory(container.Path);
            return container;
        }
    }

    public class StorageContainer : IDisposable
    {
        public string Path;

        public void Dispose()
        {
        }
    }
}
