/*
 * Drives a single drone particle. It spawns at a random child of a root DroneNode, waits out a
 * spawn delay, fades in and flies toward a target node while weaving sideways. Reset places it and
 * aims it at the first child of that node. Update does nothing until CheckSpawn (or restored save
 * data) has set Active. While moving, Update sets AtTarget within 8 units and otherwise recomputes
 * OffsetPosition, which Draw uses as the on-screen location. GetSaveData and SetSaveData copy the
 * state to and from a DroneParticleSaveData.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;

namespace Guardian
{
    public class DroneParticle : Sprite
    {
        /// <summary>
        /// Filled only by SetSaveData; GetSaveData writes the ID of TargetNode instead, or 0 when
        /// TargetNode is null.
        /// </summary>
        public long TargetNodeID;
        public Vector2 TargetPosition;
        /// <summary>
        /// Position shifted sideways by lateralOffset, recomputed by Update while the particle is
        /// not at its target; Draw places the sprite here rather than at Position.
        /// </summary>
        public Vector2 OffsetPosition;
        public DroneNode TargetNode;
        /// <summary>
        /// Fade-in opacity: 0 after Reset, raised toward 1 by Update.
        /// </summary>
        float alpha;
        /// <summary>
        /// Sideways weave distance, started by Reset and bounced around plus or minus 6 by Update.
        /// </summary>
        float lateralOffset;
        float lateralDirection;
        /// <summary>
        /// Delay that CheckSpawn compares SpawnTimeElapsed against; Reset sets it to 0, so unless
        /// it is assigned afterwards the first CheckSpawn activates the particle.
        /// </summary>
        public float SpawnTime;
        public float SpawnTimeElapsed;
        public bool Active;
        public bool AtTarget;

        public DroneParticle()
        {
        }

        #region Save and Restore
        public DroneParticleSaveData GetSaveData()
        {
            DroneParticleSaveData saveData = new DroneParticleSaveData();

            saveData.SpriteData = base.GetSaveData();
            saveData.Active = this.Active;
            saveData.Alpha = this.alpha;
            saveData.AtTarget = this.AtTarget;
            saveData.LateralDirection = this.lateralDirection;
            saveData.LateralOffset = this.lateralOffset;
            saveData.OffsetPosition = Vector2SaveData.FromVector2(this.OffsetPosition);
            saveData.SpawnTime = this.SpawnTime;
            saveData.SpawnTimeElapsed = this.SpawnTimeElapsed;
            saveData.TargetNodeID = (this.TargetNode != null) ? this.TargetNode.ID : 0;
            saveData.TargetPosition = Vector2SaveData.FromVector2(this.TargetPosition);

            return saveData;
        }

        public void SetSaveData(DroneParticleSaveData saveData)
        {
            this.SetSaveData(saveData.SpriteData);
            this.Active = saveData.Active;
            this.alpha = saveData.Alpha;
            this.AtTarget = saveData.AtTarget;
            this.lateralDirection = saveData.LateralDirection;
            this.lateralOffset = saveData.LateralOffset;
            this.OffsetPosition = saveData.OffsetPosition.AsVector2();
            this.SpawnTime = saveData.SpawnTime;
            this.SpawnTimeElapsed = saveData.SpawnTimeElapsed;
            this.TargetNodeID = saveData.TargetNodeID;
            this.TargetPosition = saveData.TargetPosition.AsVector2();
        }
        #endregion

        #region Reset
        /// <summary>
        /// Root must have at least one child; the particle starts at a random child and, if that
        /// child has children, heads for its first one at speed 100.
        /// </summary>
        public void Reset(DroneNode root)
        {
            alpha = 0;
            SpawnTimeElapsed = 0;
            SpawnTime = 0;
            Active = false;
            Free = false;
            AtTarget = false;
            // The upper bound of Random.Next is exclusive, so this yields a whole number from -5
            // to 4.
            lateralOffset = Globals.RandomNumber.Next(-5, 5);
            lateralDirection = 1.0f;
            if(Globals.RandomNumber.Next(100) < 50)
            {
                lateralDirection = -lateralDirection;
            }

            int index = Globals.RandomNumber.Next(root.Children.Count);

            DroneNode child = root.Children[index];
            this.Position = child.Position;

            if (child.Children.Count > 0)
            {
                MoveTowardsTarget(child.Children[0], 100.0f);
            }
        }
        #endregion

        /// <summary>
        /// Adds this frame's elapsed time until the total reaches SpawnTime; once Active it stays
        /// true and stops accumulating. Example: SpawnTime 0.5 with 0.2 per frame activates on the
        /// third call, at 0.6.
        /// </summary>
        public bool CheckSpawn()
        {
            if(Active)
            {
                return true;
            }

            SpawnTimeElapsed += Globals.ElapsedTime;
            if (SpawnTimeElapsed >= SpawnTime)
            {
                Active = true;
            }
            return Active;
        }

        public void MoveTowardsTarget(DroneNode targetNode, float speed)
        {
            TargetNode = targetNode;
            TargetPosition = targetNode.Position;

            Vector2 direction = TargetPosition - Position;
            // When the particle already sits on the target the direction can't be normalized, so
            // the previous Velocity is kept.
            if (direction != Vector2.Zero)
            {
                direction.Normalize();
                Velocity = direction * speed;
            }

            AtTarget = false;
        }

        #region Update and Draw
        public override void Update(GameTime gameTime)
        {
            if (!Active)
            {
                return;
            }

            // Fades in over one unit of accumulated Globals.ElapsedTime, clamped at fully opaque.
            if (alpha < 1.0f)
            {
                alpha += Globals.ElapsedTime;

                if (alpha > 1.0f)
                {
                    alpha = 1.0f;
                }
            }
            PointAt(TargetPosition, 0.0f);

            base.Update(gameTime);

            float distance = (Position - TargetPosition).Length();
            // Within 8 units counts as arrived; OffsetPosition then keeps its last value.
            if(distance < 8.0f)
            {
                AtTarget = true;
            }
            else
            {
                lateralOffset += lateralDirection * 6 * Globals.ElapsedTime;
                // The direction flips only after the offset passes 6, so it can overshoot by up to
                // one frame's step before heading back.
                if(Math.Abs(lateralOffset) > 6)
                {
                    lateralDirection = -lateralDirection;
                }
                // Translating by (0, lateralOffset) and then rotating by Rotation turns (1, 0)
                // into (1, lateralOffset) turned to the particle's heading; for example, Rotation
                // 0 and offset 3 give Position + (1, 3).
                Matrix offsetMatrix = Matrix.CreateTranslation(0, lateralOffset, 0);
                offsetMatrix *= Matrix.CreateRotationZ(this.Rotation);

                OffsetPosition = Vector2.Transform(new Vector2(1, 0), offsetMatrix);
                OffsetPosition += this.Position;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, SpriteDefinition texture)
        {
            int width = texture.Bounds.Width;
            int height = texture.Bounds.Height;
            Vector2 origin = new Vector2(width / 2, height / 2);
            // The origin is the centre of the source region, using integer halves; the destination
            // is a fixed 8 by 4 rectangle at OffsetPosition, so the source is scaled into it
            // whatever its size.
            Microsoft.Xna.Framework.Rectangle rect = new Microsoft.Xna.Framework.Rectangle((int)OffsetPosition.X, (int)OffsetPosition.Y, 8, 4);

            spriteBatch.Draw(Globals.SpriteSheet.Texture, rect, texture.Bounds, new Color(1f, 1f, 1f, alpha), 
                Rotation, origin, SpriteEffects.None, 0);
        }
        #endregion
    }
}
