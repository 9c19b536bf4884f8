/*
 * Sprites that draw a text string as a black copy at a shadow offset with the coloured copy drawn
 * over it. The timed, zoom and menu sprites each own a SpriteAnimator that their Update advances
 * once per frame and their Draw reads, as fade progress, as text scale or as a pulsing scale. Each
 * Initialize calls base.Initialize before setting position and text, and none of them touches the
 * animator.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using AlvaVio;
using AlvaVio.Sprites;

namespace Guardian
{
    /// <summary>
    /// A text sprite that does not disappear.
    /// </summary>
    public class LabelSprite : Sprite
    {
        public string Text;

        public LabelSprite()
            : base()
        {
        }

        public void Initialize(Vector2 position,
                               string text)
        {
            base.Initialize();

            Position = position;
            Text = text;
            Scale = 1.0f;
        }

        /// <summary>
        /// The shadow is drawn first so the white text covers it. Both draws use a fixed scale of
        /// 1.0, not Scale.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            spriteBatch.DrawString(spriteFont, Text, Position + Constants.TextShadowOffset, Color.Black, 0,
                                   Vector2.Zero, 1.0f, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, Text, Position, Color.White, 0,
                                   Vector2.Zero, 1.0f, SpriteEffects.None, 0);
        }
    }

    /// <summary>
    /// A text sprite that fades after a certain amount of time.
    /// </summary>
    public class TimedLabelSprite : Sprite
    {
        public string Text;

        public SpriteAnimator Animator;

        /// <summary>
        /// The animator runs from 0 to 1 over 7 time units. A new animator is not running, so
        /// Forward starts it with Elapsed at 0.
        /// </summary>
        public TimedLabelSprite()
        {
            Animator = new SpriteAnimator(0.0f, 1.0f, 7.0f);
            Animator.Forward();
        }

        public void Initialize(Vector2 position, string text)
        {
            base.Initialize();

            Position = position;
            Text = text;
            Scale = 1.0f;
        }

        /// <summary>
        /// Forward rewinds Elapsed to 0 only when the animator has stopped. While it is still
        /// running, this only keeps the direction forward.
        /// </summary>
        public void Reset()
        {
            Animator.Forward();
        }

        /// <summary>
        /// Jumping Elapsed to 80% of AnimationTime skips straight to the fade phase, e.g. 5.6 of 7,
        /// leaving 1.4 to fade. A label already fading keeps its place.
        /// </summary>
        public void FadeImmediately()
        {
            if (Animator.Elapsed < Animator.AnimationTime * 0.8f)
            {
                Animator.Elapsed = Animator.AnimationTime * 0.8f;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Running is sampled before the update so that Free is set only on the frame where the
            // non-looping animator reaches its end and stops.
            bool lastRunning = Animator.Running;

            Animator.Update();

            if (lastRunning && !Animator.Running)
            {
                // Label disappears
                Free = true;
            }

            base.Update(gameTime);
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            float alpha;

            // The animator clamps Elapsed to 0..AnimationTime, so relativeElapsed stays within
            // 0..1.
            float relativeElapsed = Animator.Elapsed / Animator.AnimationTime;

            // Opacity stays full for the first 80%, then fades linearly to 0. At 0.9, alpha is 1 -
            // 0.1/0.2 = 0.5.
            if (relativeElapsed >= 0.8f)
            {
                alpha = 1.0f - (relativeElapsed - 0.8f) / (1 - 0.8f);
            }
            else
            {
                alpha = 1.0f;
            }

            spriteBatch.DrawString(spriteFont, Text, Position + Constants.TextShadowOffset, new Color(0, 0, 0, alpha), 0,
                       Vector2.Zero, 1.0f, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, Text, Position, new Color(1.0f, 1.0f, 1.0f, alpha), 0,
                                   Vector2.Zero, 1.0f, SpriteEffects.None, 0);
        }
    }

    /// <summary>
    /// A text sprite that zooms out and then disappears.
    /// </summary>
    public class ZoomLabelSprite : Sprite
    {
        public string Text;

        public SpriteAnimator Animator;

        public ZoomLabelSprite()
        {
            // Value grows from 0.2 to 1.5 over 0.4 time units and is used as the draw scale.
            Animator = new SpriteAnimator(0.2f, 1.5f, 0.4f);
            Animator.Forward();
        }

        public void Initialize(Vector2 position, string text)
        {
            base.Initialize();

            Position = position;
            Text = text;
            Scale = 1.0f;
        }

        public override void Update(GameTime gameTime)
        {
            bool lastRunning = Animator.Running;

            Animator.Update();

            if (lastRunning && !Animator.Running && Animator.AnimationDirection > 0)
            {
                // Label disappears
                Visible = false;
            }

            base.Update(gameTime);
        }

        public void Reset()
        {
            Animator.Forward();
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            // Using half the measured text size as the origin places Position at the text's
            // centre, so the zoom scales around the centre. The shadow uses the same origin and
            // scale so it stays aligned.
            Vector2 origin = spriteFont.MeasureString(Text);
            origin.X = origin.X / 2.0f;
            origin.Y = origin.Y / 2.0f;

            spriteBatch.DrawString(spriteFont, Text, Position + Constants.TextShadowOffset, Color.Black, 0,
                       origin, Animator.Value, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, Text, Position, Color.White, 0,
                                   origin, Animator.Value, SpriteEffects.None, 0);
        }
    }

    /// <summary>
    /// Describes a game menu item
    /// </summary>
    public class MenuItemSprite : Sprite
    {
        public string Text;
        public Color TextColor;
        public bool Selected;
        public GameState TargetState;
        public MenuSelectDelegate MenuSelect;
        public SpriteAnimator Animator;
        public bool Enabled;
        public string HelpText;

        private WindowSprite backgroundWindow;

        public MenuItemSprite()
        {
            backgroundWindow = new WindowSprite();
            // A scale pulse from 1.0 to 1.07 over 0.4 time units. It is not started here; Select
            // starts it.
            Animator = new SpriteAnimator(1.0f, 1.07f, 0.4f);
        }

        /// <summary>
        /// This overload sets a target state and help text and leaves MenuSelect as it was.
        /// </summary>
        public void Initialize(Vector2 position,
                               string text,
                               Color color,
                               GameState targetState,
                               string helpText)
        {
            base.Initialize();

            Position = position;
            TextColor = color;
            Text = text;
            Scale = 1.0f;
            TargetState = targetState;
            Enabled = true;
            HelpText = helpText;

            // A 250 by 48 rectangle centred on Position.
            backgroundWindow.Bounds = new Rectangle((int)Position.X - 125, (int)Position.Y - 24, 250, 48);
        }

        /// <summary>
        /// This overload uses the delegate instead of a target state. TargetState is set to None
        /// and HelpText is left as it was.
        /// </summary>
        public void Initialize(Vector2 position,
                               string text,
                               Color color,
                               MenuSelectDelegate select)
        {
            base.Initialize();

            Position = position;
            TextColor = color;
            Text = text;
            Scale = 1.0f;
            TargetState = GameState.None;
            MenuSelect = select;
            Enabled = true;

            backgroundWindow.Bounds = new Rectangle((int)Position.X - 125, (int)Position.Y - 24, 250, 48);
        }

        public void Select(bool select)
        {
            // Repeated calls with the same value do nothing, so the animation is not restarted
            // every frame.
            if (Selected != select)
            {
                Selected = select;

                // With Loop on, the animator flips direction at each end and keeps running, so a
                // selected item pulses between 1.0 and 1.07. Turning Loop off and going backward
                // lets it shrink to 1.0 and stop there.
                Animator.Loop = select;

                if (Selected)
                {
                    Animator.Forward();
                }
                else
                {
                    Animator.Backward();
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            Animator.Update();

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws at the given position and alpha rather than Position, so the caller controls
        /// placement and fading.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, SpriteFont spriteFont, float alpha, Vector2 position)
        {
            Vector2 origin = spriteFont.MeasureString(Text);
            origin.X = origin.X / 2.0f;
            origin.Y = origin.Y / 2.0f;

            origin = Vector2.Zero;

            Color color;

            // The disabled grey takes precedence over the selected highlight.
            if (!Enabled)
            {
                color = new Color(0.3f, 0.3f, 0.3f, alpha);
            }
            else if (Selected)
            {
                color = new Color(Color.LightGreen, alpha);
            }
            else
            {
                color = new Color(TextColor, alpha);
            }

            // With a zero origin, the Animator.Value scale grows the text from its top-left
            // corner.
            spriteBatch.DrawString(spriteFont, Text, position + Constants.MenuTextShadowOffset,
                       new Color(0, 0, 0, alpha), 0,
                       origin, Animator.Value, SpriteEffects.None, 0);
            
            spriteBatch.DrawString(spriteFont, Text, position,
                       color, 0,
                       origin, Animator.Value, SpriteEffects.None, 0);
        }
    }
}
