using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AlvaVio.Sprites;
using Microsoft.Xna.Framework.Graphics;

namespace Guardian
{
    // Provides an explosion sprite
    public class ExplosionSprite
    {
        // Constants
        public const int MaxParticles = 200;

        // Attributes
        List<ParticleData> particleList;
        public Texture2D explosionTexture;
        SpriteDefinition explosionDefinition; // Used for generating the explosion pieces
        ExplosionSize explosionSize;
        int nextParticleIndex;

        // Animation support
        bool animated;
        Texture2D explosionSheet;
        float frameTime = 0.05f;
        int frameWidth = 100;
        int frameHeight = 100;
        int frameTop;
        int frameBottom;
        int frameRows = 4;

        // Properties
        public ExplosionSize ExplosionSize
        {
            get { return explosionSize; }
            set { explosionSize = value; }
        }

        public float Radius { get { return radius; } }

        public float RadiusScale { get { return radiusScale; } }

        public bool Collidable { get { return collidable; } set { collidable = value; } }

        // Attributes
        Vector2 position;
        Vector2 velocity;
        int explosionIndex;
        Rectangle frame;
        float frameElapsed;
        float targetScale;
        float targetScaleProgress;
        float radiusScale;
        float maxRadiusScale;
        float radius;
        bool radiusIncrease;
        bool collidable;

        // Properties
        public bool Free { get; set; }

        public Vector2 Position { get { return position; } set { position = value; } }
        public Vector2 Velocity { get { return velocity; } set { velocity = value; } }

        public void SetAnimation(Texture2D explosionSheet)
        {
            this.explosionSheet = explosionSheet;
            this.animated = true;
        }

        // Construction
        public ExplosionSprite()
        {
            // Get the explosion texture data
            explosionDefinition = Globals.SpriteSheet["ExplosionParticle3"];

            // Create a new particle list
            particleList = new List<ParticleData>(MaxParticles);

            // Set up a set of empty particles
            for (int i = 0; i < MaxParticles; i++)
            {
                ParticleData particle = new ParticleData();
                particle.Free = true;

                particleList.Add(particle);
            }
        }

        // Initializes the explosion
        public void Initialize()
        {
            // Set up the base information for the explosion
            Velocity = Vector2.Zero;
            radiusScale = 0.3f;
            maxRadiusScale = 0.66f;
            radius = 45.0f;
            radiusIncrease = true;
            collidable = true;
            nextParticleIndex = -1;
            animated = false;
            explosionSheet = null;

            // Initialize the explosion particles
            for (int i = 0; i < MaxParticles; i++)
            {
                ParticleData particle = particleList[i];

                particle.Free = true;

                particleList[i] = particle;
            }

            // Calculate explosion particles
            switch (explosionSize)
            {
                case ExplosionSize.Nuclear:

                    // Set explosion data
                    if (animated == false)
                    {
                        for (int i = 0; i < 80; i++)
                        {
                            AddExplosionParticle(Position, 200.0f, 8000.0f, i);
                        }
                    }

                    radius = 215.0f;
                    radiusScale = 0.075f;
                    targetScale = 6.5f;
                    frameTime = 0.09f;

                    break;

                case ExplosionSize.Large:

                    // Set explosion data
                    if (animated == false)
                    {
                        for (int i = 0; i < 60; i++)
                        {
                            AddExplosionParticle(Position, 60.0f, 5000.0f, i);
                        }
                    }

                    radius = 70.0f;
                    targetScale = 1.6f;
                    frameTime = 0.05f;

                    break;

                case ExplosionSize.Small:

                    // Set explosion data
                    if (animated == false)
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            AddExplosionParticle(Position, 10.0f, 1500.0f, i);
                        }
                    }

                    radius = 25.0f;
                    targetScale = 0.7f;
                    frameTime = 0.01f;

                    break;

                case ExplosionSize.Normal:

                    // Set explosion data
                    if (animated == false)
                    {
                        for (int i = 0; i < 40; i++)
                        {
                            AddExplosionParticle(Position, 30.0f, 4000.0f, i);
                        }
                    }

                    radius = 50.0f;
                    targetScale = 1.3f;
                    frameTime = 0.035f;

                    break;
            }

            // Scale up the overall explosion
            if (explosionSize != ExplosionSize.Nuclear)
            {
                targetScale *= 1.5f;
                radius *= 1.5f;
            }

            targetScaleProgress = 0.0f;

            // Initialize the animation frame
            frame = new Rectangle(2, 2, frameWidth, frameHeight);
        }

        // Load and save from serialized form
        public void SetSaveData(ExplosionSaveData saveData)
        {
            // Load the explosion animation
            SetExplosionAnimation(saveData.ExplosionIndex);

            // Load the explosion's info
            position = saveData.Position.AsVector2();
            velocity = saveData.Velocity.AsVector2();
            frame = saveData.Frame.AsRectangle();
            frameElapsed = saveData.FrameElapsed;
            targetScale = saveData.TargetScale;
            targetScaleProgress = saveData.TargetScaleProgress;
            radiusScale = saveData.RadiusScale;
            maxRadiusScale = saveData.MaxRadiusScale;
            radius = saveData.Radius;
            radiusIncrease = saveData.RadiusIncrease;
            collidable = saveData.Collidable;
            animated = true;
            Free = false;
        }

        public ExplosionSaveData GetSaveData()
        {
            ExplosionSaveData saveData = new ExplosionSaveData();

            // Save the serialized form of the data
            saveData.Position = Vector2SaveData.FromVector2(position);
            saveData.Velocity = Vector2SaveData.FromVector2(velocity);
            saveData.ExplosionIndex = explosionIndex;
            saveData.Frame = RectangleSaveData.FromRectangle(frame);
            saveData.FrameElapsed = frameElapsed;
            saveData.TargetScale = targetScale;
            saveData.TargetScaleProgress = targetScaleProgress;
            saveData.RadiusScale = radiusScale;
            saveData.MaxRadiusScale = maxRadiusScale;
            saveData.Radius = radius;
            saveData.RadiusIncrease = radiusIncrease;
            saveData.Collidable = collidable;

            return saveData;
        }

        // Add a new particle to the explosion
        private void AddExplosionParticle(Vector2 explosionPos, float explosionSize, 
            float maxAge, float rotation)
        {
            // Locate the next free particle
            nextParticleIndex++;

            ParticleData particle = particleList[nextParticleIndex];

            // Initialize particle values
            particle.Free = false;
            particle.Position = Vector2.Zero;
            particle.Age = 0.0f;
            particle.MaxAge = maxAge;
            particle.Scaling = 0.25f;
            particle.ModColor = Color.White;

            // Generate a random distance that the particle will end up in the middle of the explosion
            float dist = (float)(Globals.RandomNumber.NextDouble() + 0.01) * explosionSize;
            Vector2 pos = new Vector2(dist, 0.0f);

            // Generate a rotation
            float angle = MathHelper.ToRadians((float)Globals.RandomNumber.Next(360));
            pos = Vector2.Transform(pos, Matrix.CreateRotationZ(angle));

            // Determine the particle's movement direction
            particle.Direction = pos * 2.0f;

            // Generate the particle's acceleration
            particle.Acceleration = -particle.Direction;

            // Assign the particle's rotation
            particle.Rotation = rotation;

            // Store the updated particle
            particleList[nextParticleIndex] = particle;
        }

        // Updates the particles
        private void UpdateParticles(GameTime gameTime)
        {
            // Count active particles
            bool wereThereParticles = false;
            int activeParticles = 0;

            // Process each particle
            for (int i = 0; i < particleList.Count; i++)
            {
                ParticleData particle = particleList[i];

                // If the particle is free, skip it
                if (!particle.Free)
                {
                    // Update the age of the particle
                    particle.Age += Globals.ElapsedTime * 1000.0f;

                    // See if the particle has expired
                    if (particle.Age > particle.MaxAge)
                    {
                        wereThereParticles = true;
                        particle.Free = true;
                        particleList[i] = particle;
                    }
                    else
                    {
                        activeParticles++;

                        // Update the particle's position
                        float time = particle.Age / particle.MaxAge;
                        particle.Position = 0.5f * particle.Acceleration * time * time + 
                            particle.Direction * time;

                        // Update the particle's color alpha and fade it out
                        float darkness = 1.0f - time;
                        particle.ModColor = new Color(darkness, darkness, darkness, darkness);

                        // Update the size of the particle based on its position
                        float len = particle.Position.Length();
                        particle.Scaling = (50.0f + len) / 132.0f * 2.0f;

                        // Store the updated particle
                        particleList[i] = particle;
                    }
                }
            }

            if (wereThereParticles && activeParticles == 0)
            {
                Free = true;
            }
        }

        // Sets the explosion animation frame
        public void SetExplosionAnimation(int index)
        {
            explosionIndex = index;
            frameTop = index * frameHeight * frameRows;
            frameBottom = frameTop + frameHeight * frameRows;
            frame = new Rectangle(0, frameTop, frameWidth, frameHeight);
        }

        // Updates the explosion
        public void Update(GameTime gameTime)
        {
            // Don't update if not active
            if (Free)
            {
                return;
            }

            if (animated == false)
            {
                // Update the particles
                UpdateParticles(gameTime);
            }
            else
            {
                frameElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (frameElapsed >= frameTime)
                {
                    frameElapsed = 0.0f;
                    frame.X += frameWidth;

                    if ((frame.X + frameWidth) >= explosionSheet.Width)
                    {
                        frame.X = 0;
                        frame.Y += frameHeight;
                        if (frame.Y >= frameBottom)
                        {
                            this.Free = true;
                        }
                    }
                }
            }

            // Update the explosion's radius
            if (radiusIncrease)
            {
                // Update the radius scale
                radiusScale += 0.2f * Globals.ElapsedTime;

                // Determine if the we are done
                if (radiusScale >= maxRadiusScale)
                {
                    radiusIncrease = false;
                }
            }
            else
            {
                // Shrink the radius and stop at minimum
                radiusScale = Math.Max(radiusScale - 0.5f * Globals.ElapsedTime, 0.1f);
            }
        }

        // Draws the explosion
        private void DrawAnimated(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (explosionSheet == null)
            {
                return;
            }

            // Set local variables
            Vector2 origin = new Vector2((float)(frameWidth / 2), (float)(frameHeight / 2));

            // Get the explosion scale to be used in the draw call
            if (radiusIncrease)
            {
                targetScaleProgress = radiusScale / maxRadiusScale;
            }
            else
            {
                targetScaleProgress = 1.0f;
            }

            Rectangle source = frame;

            // Draw the sprite
            spriteBatch.Draw(explosionSheet,
                Position,
                source,
                Color.White,     // Color
                0.0f,               // Rotation 
                origin,             // Origin  
                targetScale * targetScaleProgress,      // Scale
                SpriteEffects.None,
                0.0f);
        }

        // Draws the explosion
        public void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // If the sprite is not in use, don't draw
            if (Free)
            {
                return;
            }

            if (animated)
            {
                DrawAnimated(spriteBatch, gameTime);
            }
            else
            {
                // Determine the origin
                Vector2 origin = new Vector2((float)(explosionDefinition.Bounds.Width / 2),
                    (float)(explosionDefinition.Bounds.Height / 2));

                // Draw each particle
                for (int i = 0; i < particleList.Count; i++)
                {
                    ParticleData particle = particleList[i];

                    // If the particle is free, skip it
                    if (!particle.Free)
                    {
                        // Draw the particle, using the assigned color
                        spriteBatch.Draw(explosionDefinition.Texture,
                            Position + particle.Position,
                            explosionDefinition.Bounds,
                            particle.ModColor,
                            particle.Rotation,
                            origin,
                            particle.Scaling,
                            SpriteEffects.None,
                            1.0f);
                    }
                }
            }
        }
    }
}
