using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;

namespace Guardian
{
    // Sprite exploder to break up ships into pieces
    public class SpriteExploder : Sprite
    {
        // Constants
        private const int MaxPieces = 100;

        // Attributes
        List<SpritePiece> Pieces;
        SpriteDefinition texture;
        int spriteWidth;
        int spriteHeight;
        float pieceWidth;
        float pieceHeight;

        // Construction
        public SpriteExploder()
        {
            // Create a piece list
            Pieces = new List<SpritePiece>();

            // Create each piece
            for (int i = 0; i < MaxPieces; i++)
            {
                Pieces.Add(new SpritePiece());
            }
        }

        // Initialization
        public override void Initialize()
        {
            // Call base class version
            base.Initialize();
        }

        // Initializes the pieces from the given sprite
        public void InitializePieces(Vector2 position, SpriteDefinition texture)
        {
            // Set up local variables
            this.Position = position;
            this.texture = texture;
            spriteWidth = texture.Bounds.Width;
            spriteHeight = texture.Bounds.Height;
            pieceWidth = (float)spriteWidth / 8.0f;
            pieceHeight = (float)spriteHeight / 8.0f;

            // Start at the first piece
            int pieceIndex = 0;

            // Go through the widths of the sprite
            for (float w = 0; w < (float)spriteWidth; w += pieceWidth)
            {
                // Go through the heights of the sprite
                for (float h = 0; h < (float)spriteHeight; h += pieceHeight)
                {
                    // Create a new piece
                    SpritePiece piece = new SpritePiece();

                    // Set the piece's position
                    piece.Position = this.Position + new Vector2(w, h);

                    // Generate a random velocity direction
                    float randX = (float)Globals.RandomNumber.NextDouble() - 0.5f;
                    float randY = (float)Globals.RandomNumber.NextDouble() - 0.5f;
                    piece.Velocity = new Vector2(randX, randY);

                    // Make sure the normalized velocity isn't zero
                    if (piece.Velocity == Vector2.Zero)
                    {
                        piece.Velocity.X += 0.1f;
                    }

                    // Normalize the velocity
                    piece.Velocity.Normalize();

                    // Set the piece's velocity
                    piece.Velocity = piece.Velocity * (70.0f * (float)(Globals.RandomNumber.NextDouble() - 0.5));

                    // Set the piece's source rectangle
                    piece.SourceRectangle = new Rectangle(
                        texture.Bounds.Left + (int)w, texture.Bounds.Top + (int)h,
                        (int)pieceWidth, (int)pieceHeight);

                    // Set the piece's age
                    piece.Age = 0.0f;
                    piece.MaxAge = 3.0f;

                    // Set the piece's angle
                    piece.Angle = 0.0f;
                    piece.RotationRate = 45.0f * (float)Globals.RandomNumber.NextDouble();

                    // Store the piece data
                    Pieces[pieceIndex++] = piece;

                    // Check to see if there are too many pieces
                    if (pieceIndex >= MaxPieces)
                    {
                        break;
                    }
                }
            }

        }

        // Updates the sprite exploder
        public override void Update(GameTime gameTime)
        {
            // If the sprite is not in use, don't update
            if (Free)
            {
                return;
            }

            // Count used pieces
            int usedPieces = 0;

            // Update each piece
            for (int i = 0; i < Pieces.Count; i++)
            {
                SpritePiece piece = Pieces[i];

                // Skip free pieces
                if (piece.Age != -1.0f)
                {
                    // Update the piece's age
                    piece.Age += Globals.ElapsedTime;

                    // Check to see if the piece has aged out
                    if (piece.Age >= piece.MaxAge)
                    {
                        // Free it
                        piece.Age = -1.0f;
                    }
                    else
                    {
                        // Count it as used
                        usedPieces++;

                        // Update the piece's render angle
                        piece.Angle = (piece.Angle + (piece.RotationRate * Globals.ElapsedTime)) % 360.0f;

                        // Update the piece's position
                        piece.Position = piece.Position + (piece.Velocity * Globals.ElapsedTime);
                    }

                    Pieces[i] = piece;
                }
            }

            // Free the exploder if no pieces are in use
            if (usedPieces == 0)
            {
                Free = true;
            }
        }

        // Draws the sprite
        public void Draw(SpriteBatch spriteBatch)
        {
            // Find the center of the sprite
            Vector2 center = new Vector2((float)spriteWidth * 0.5f, (float)spriteHeight * 0.5f);

            // Draw each piece
            foreach (SpritePiece piece in Pieces)
            {
                // Skip free pieces
                if (piece.Age >= 0.0f)
                {
                    // Get the fraction of life left
                    float fractionLife = piece.Age / piece.MaxAge;

                    // Compute the piece's clip color
                    Color color = new Color(1.0f, 1.0f, 1.0f, 1.0f - fractionLife);

                    // Draw the piece
                    spriteBatch.Draw(Globals.SpriteSheet.Texture,
                        piece.Position,
                        piece.SourceRectangle,
                        color,          // Color
                        MathHelper.ToRadians(piece.Angle),      // Rotation 
                        center,         // Origin  
                        Vector2.One,    // Scale
                        SpriteEffects.None,
                        0.0f);         
                }
            }
        }
    }
}
