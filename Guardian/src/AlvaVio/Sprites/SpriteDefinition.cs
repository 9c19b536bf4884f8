/*
 * Names one image on a sprite sheet by its rectangle; Name and Bounds come from XML, while the
 * texture is left out of serialization and attached on loading.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace AlvaVio.Sprites
{
    [Serializable]
    public class SpriteDefinition
    {
        public string Name;
        public Rectangle Bounds;

        [XmlIgnore]
        public Texture2D Texture;

        public SpriteDefinition()
        {
        }

        public SpriteDefinition(string name, Rectangle bounds, Texture2D texture)
        {
            this.Name = name;
            this.Bounds = bounds;
            this.Texture = texture;
        }
    }
}
