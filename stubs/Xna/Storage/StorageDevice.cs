// Stand-in for XNA Framework 3.1: StorageDevice and StorageContainer, the chosen storage as folders under a root folder (XNA_STORAGE_ROOT, else XnaStorage in the local application data folder).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        internal StorageDevice()
        {
        }

        /// <summary>The folder that holds the containers, read from the environment when used.</summary>
        internal static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("XNA_STORAGE_ROOT");
                if (string.IsNullOrEmpty(root))
                    root = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "XnaStorage");
                return root;
            }
        }

        /// <summary>A folder on disk is always there.</summary>
        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>Opens the container of that name: its folder under the root, made if missing.</summary>
        public StorageContainer OpenContainer(string titleName)
        {
            if (titleName == null)
                throw new ArgumentNullException("titleName");
            if (titleName.Length == 0 || titleName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                throw new ArgumentException("The container name is not a valid folder name.", "titleName");
            string path = System.IO.Path.Combine(Root, titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string path;

        internal StorageContainer(string path)
        {
            this.path = path;
        }

        /// <summary>The container's folder, where the game reads and writes its files.</summary>
        public string Path
        {
            get { return path; }
        }

        /// <summary>Closes the container; its files stay in the folder.</summary>
        public void Dispose()
        {
        }
    }
}
