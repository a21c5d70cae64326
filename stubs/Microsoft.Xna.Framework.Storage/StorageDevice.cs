// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage.StorageDevice: the device is a folder on
// disk, named by the AVOIDER_STORAGE environment variable, else "AvoiderStorage" under the local
// application data folder. The selector and container opening finish at once.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        readonly string folder;

        StorageDevice(string folder)
        {
            this.folder = folder;
        }

        // Test hook: makes the selector answer "cancelled" (EndShowSelector returns null).
        public static bool SelectorCancels { get; set; }

        public bool IsConnected => true;

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            string folder = Environment.GetEnvironmentVariable("AVOIDER_STORAGE");

            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AvoiderStorage");
            }

            return CompletedAsyncResult.Complete(SelectorCancels ? null : new StorageDevice(folder), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice) ((CompletedAsyncResult) result).Result;
        }

        // The container is the subfolder named displayName, created if missing.
        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string path = Path.Combine(folder, displayName);
            Directory.CreateDirectory(path);
            return CompletedAsyncResult.Complete(new StorageContainer(path), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer) ((CompletedAsyncResult) result).Result;
        }
    }
}
