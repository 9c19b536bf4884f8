// Stand-in for XNA Framework 3.1: ContentManager loads assets from the files under RootDirectory (Texture2D from .png, SpriteFont from .spritefont, Effect from .fx), resolving '\' and letter case, and keeps one object per asset name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using StbImageSharp;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ContentManager(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");
            ServiceProvider = serviceProvider;
            RootDirectory = "";
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        /// <summary>Loads the asset once; loading the same name again gives the same object.</summary>
        public virtual T Load<T>(string assetName)
        {
            if (string.IsNullOrEmpty(assetName))
                throw new ArgumentNullException("assetName");
            string key = assetName.Replace('\\', '/');
            lock (loaded)
            {
                object asset;
                if (loaded.TryGetValue(key, out asset))
                {
                    if (asset is T)
                        return (T)asset;
                    throw new ContentLoadException("Asset " + assetName + " was loaded as " + asset.GetType().Name + ", not " + typeof(T).Name + ".");
                }
                asset = Read(assetName, typeof(T));
                loaded.Add(key, asset);
                return (T)asset;
            }
        }

        /// <summary>Disposes the loaded assets and forgets them, so the next Load reads the file again.</summary>
        public virtual void Unload()
        {
            lock (loaded)
            {
                foreach (var asset in loaded.Values.OfType<IDisposable>())
                    asset.Dispose();
                loaded.Clear();
            }
        }

        /// <summary>
        /// This stub reads a source file: .png for Texture2D, .spritefont for SpriteFont and .fx
        /// for Effect, and it rejects every other type. XNA's ContentManager reads .xnb files
        /// compiled by the content pipeline instead.
        /// </summary>
        private object Read(string assetName, Type type)
        {
            string extension;
            if (type == typeof(Texture2D))
                extension = ".png";
            else if (type == typeof(SpriteFont))
                extension = ".spritefont";
            else if (type == typeof(Effect))
                extension = ".fx";
            else
                throw new ContentLoadException("Cannot load " + assetName + " as " + type.Name + ".");

            string path = Resolve(assetName, extension);
            if (path == null)
                throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
            var service = ServiceProvider.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
            if (service == null)
                throw new InvalidOperationException("No Graphics Device Service");
            try
            {
                if (type == typeof(SpriteFont))
                    return SpriteFont.FromDescription(path);
                if (type == typeof(Effect))
                    return Effect.FromSource(service.GraphicsDevice, File.ReadAllText(path));
                using (var stream = File.OpenRead(path))
                {
                    var image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
                    var rgba = image.Data;
                    var pixels = new uint[image.Width * image.Height];
                    for (int i = 0, j = 0; i < pixels.Length; i++, j += 4)
                        pixels[i] = ((uint)rgba[j + 3] << 24) | ((uint)rgba[j] << 16) | ((uint)rgba[j + 1] << 8) | rgba[j + 2];
                    return new Texture2D(service.GraphicsDevice, image.Width, image.Height, pixels);
                }
            }
            catch (Exception e)
            {
                throw new ContentLoadException("Error loading \"" + assetName + "\": " + e.Message, e);
            }
        }

        /// <summary>The file under AppContext.BaseDirectory/RootDirectory for the asset, each part of the path matched without regard to case; null when there is none.</summary>
        private string Resolve(string assetName, string extension)
        {
            // This stub searches from AppContext.BaseDirectory and matches each folder and file
            // name without regard to case, on any file system.
            var parts = (RootDirectory + "/" + assetName).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            string path = AppContext.BaseDirectory;
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(path))
                    return null;
                bool last = i == parts.Length - 1;
                string wanted = last ? parts[i] + extension : parts[i];
                string exact = Path.Combine(path, wanted);
                if (last ? File.Exists(exact) : Directory.Exists(exact))
                {
                    path = exact;
                    continue;
                }
                var entries = last ? Directory.GetFiles(path) : Directory.GetDirectories(path);
                path = entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), wanted, StringComparison.OrdinalIgnoreCase));
                if (path == null)
                    return null;
            }
            return path;
        }
    }
}
