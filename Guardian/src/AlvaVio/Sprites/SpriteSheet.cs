/*
 * Holds one sheet texture and a lookup from names to definitions whose entries all point at that
 * texture.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace AlvaVio.Sprites
{
    public class SpriteSheet : IDisposable
    {
        private Texture2D texture;
        private Dictionary<string, SpriteDefinition> sprites;

        public Texture2D Texture { get { return texture; } }
        public Dictionary<string, SpriteDefinition> Sprites { get { return sprites; } }
        /// <summary>
        /// Reads the dictionary directly, so a name that is not on the sheet throws.
        /// </summary>
        public SpriteDefinition this[string index] { get { return sprites[index]; } }

        public SpriteSheet()
        {
        }

        public void Load(ContentManager content, string fileName, string resourceName)
        {
            this.texture = content.Load<Texture2D>(resourceName);

            // The stream is closed however the reading ends.
            using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer ser = new XmlSerializer(typeof(List<SpriteDefinition>));
                // The reader resolves no external resources while it parses the definition list.
                XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { XmlResolver = null });
                List<SpriteDefinition> spriteList = (List<SpriteDefinition>)ser.Deserialize(reader);

                sprites = new Dictionary<string,SpriteDefinition>();
                foreach (SpriteDefinition sprite in spriteList)
                {
                    sprite.Texture = texture;
                    // Each definition gets the sheet texture; a repeated name makes Add throw.
                    sprites.Add(sprite.Name, sprite);
                }

                stream.Close();
            }
        }

        public void Load(Texture2D texture, List<SpriteDefinition> sprites)
        {
            this.texture = texture;

            this.sprites = new Dictionary<string, SpriteDefinition>();
            for (int i = 0; i < sprites.Count; i++)
            {
                SpriteDefinition sprite = sprites[i];
                // Copies each definition with the given texture rather than keeping the caller's
                // objects.
                this.sprites.Add(sprite.Name, new SpriteDefinition(sprite.Name, sprite.Bounds, texture));
            }
        }

        public void Dispose()
        {
            // Only the texture is released; the definitions still refer to it afterwards.
            if (texture != null)
                texture.Dispose();
            texture = null;
        }
    }
}
