/*
 * Floating score text that drifts upward, fades out during the second half of its life, and then
 * marks itself free. It can be saved and restored along with the base sprite data.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Guardian
{
    public class ScoreSprite : Sprite
    {
        public string Text;
        public Color TextColor;
        public float MaxAge;

        public void Initialize(Vector2 position, string text, Color color)
        {
            Position = position;
            TextColor = color;
            Text = text;
            Scale = 1;

            Velocity.X = 0;
            // Stored as a positive value, and Update subtracts it from Y so the text rises at 15
            // units per second.
            Velocity.Y = 15;

            Age = 0;
            MaxAge = Constants.MaxScoreSpriteAge;

            Free = false;
        }

        public ScoreSpriteSaveData GetSaveData()
        {
            ScoreSpriteSaveData scoreSpriteSaveData = new ScoreSpriteSaveData();
            scoreSpriteSaveData.SpriteData = base.GetSaveData();
            scoreSpriteSaveData.Text = Text;
            scoreSpriteSaveData.TextColor = TextColor;
            scoreSpriteSaveData.MaxAge = MaxAge;

            return scoreSpriteSaveData;
        }

        public void SetSaveData(ScoreSpriteSaveData saveData)
        {
            SetSaveData(saveData.SpriteData);
            Text = saveData.Text;
            TextColor = saveData.TextColor;
            MaxAge = saveData.MaxAge;
        }

        public override void Update(GameTime gameTime)
        {
            Age += 1 * Globals.ElapsedTime;

            if (Age >= MaxAge)
            {
                Free = true;
                return;
            }

            Position.Y -= Velocity.Y * Globals.ElapsedTime;

            float fadeTime = MaxAge * .5f;
            if (Age >= fadeTime)
            {
                // Alpha falls linearly from 255 to 0. With MaxAge 2, fading starts at age 1, and
                // at age 1.5 alpha is (1 - 0.5) × 255 = 127.
                TextColor.A = (byte)((1 - ((Age - fadeTime) / fadeTime)) * 255);
            }
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            // Half the measured size becomes the origin, which centers the text on Position at any
            // scale.
            Vector2 origin = spriteFont.MeasureString(Text);
            origin.X /= 2;
            origin.Y /= 2;

            spriteBatch.DrawString(spriteFont, Text, Position, TextColor, 0, origin, Scale, SpriteEffects.None, 0);
        }
    }
}
