/*
 * Runs as its own Game with a 1280 by 720 back buffer. The constructor keeps the exception and
 * sets up graphics, LoadContent creates the sprite batch and the arial14 font, Update polls the
 * gamepads, and Draw writes two white lines of text on black.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Guardian
{
    /// <summary>
    /// Shown when an exception escapes the game: the exception's message stays on screen until a
    /// button is pressed, then the program exits.
    /// </summary>
    public class ExceptionGame : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SpriteFont font;
        Exception exception;

        public ExceptionGame(Exception exception)
        {
            this.exception = exception;
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>(@"fonts\arial14");
        }

        protected override void Update(GameTime gameTime)
        {
            // Walks PlayerIndex One through Four by incrementing the enum and tests every Buttons
            // value on each pad, so a button on any of the four pads ends the program; the
            // keyboard and mouse are not read.
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                foreach (Buttons button in Enum.GetValues(typeof(Buttons)))
                {
                    if (GamePad.GetState(index).IsButtonDown(button))
                        Exit();
                }
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();
            // Only the exception's Message is shown, not its type or stack. The text starts at
            // (128, 72), a tenth of the back buffer's 1280 by 720.
            spriteBatch.DrawString(font, "An error has occurred: " + exception.Message, new Vector2(128, 72), Color.White);
            // Sits 48 pixels below the first line.
            spriteBatch.DrawString(font, "Press any button to exit.", new Vector2(128, 120), Color.White);
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
