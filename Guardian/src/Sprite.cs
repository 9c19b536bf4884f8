/*
 * Holds the state shared by the game's sprites and moves them each frame. Initialize takes a new
 * ID from Globals.State and sets defaults. GetSaveData, SetSaveData and CopyFrom move the same set
 * of fields between sprites and save records, and the last two look the owning player up again by
 * ID. Update waits out DelayTime, runs the dying countdown, applies gravity, spins the sprite and
 * frees it off screen; Draw fades a dying sprite out over DeathTime. Age is only read here.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using System.Xml.Serialization;
using AlvaVio.Sprites;

namespace Guardian
{
    public class Sprite
    {
        public float Timer;
        /// <summary>
        /// ID comes from Globals.State.GetNextID. TargetID and OwningPlayerID use -1 for none and
        /// are what save records keep in place of object references.
        /// </summary>
        public long ID, TargetID, OwningPlayerID;
        public Vector2 Position, Velocity, Acceleration;
        public float Rotation, RotationRate, Scale;
        /// <summary>
        /// DieTime below 0 means alive; from 0 upward Update counts it in seconds, and the sprite
        /// is freed once it reaches DeathTime, which Initialize sets to 100.
        /// </summary>
        public float DieTime, deathTime, Life, Age, Speed;
        public float DelayTime;
        public bool Gravity;
        public bool MoveWhileDying;
        public bool HasTarget;
        public bool Targeted;
        public bool FreeWhenOffScreen;
        public bool Offscreen;
        public bool Visible;
        public bool DisableMovement;
        public bool Collidable;
        public bool CollidablePlanet;
        public bool PassedShield;

        Sprite target;
        public Sprite Target
        {
            get { return target; }
            // Setting Target keeps TargetID in step, -1 for null, so the target can be saved by
            // ID; HasTarget is not touched here.
            set
            {
                target = value;
                if (target != null)
                {
                    TargetID = target.ID;
                }
                else
                {
                    TargetID = -1;
                }
            }
        }

        Player owningPlayer;
        public Player OwningPlayer
        {
            get { return owningPlayer; }
            // The setter leaves OwningPlayerID as it was; GetSaveData takes the ID from this
            // object instead.
            set
            {
                owningPlayer = value;
            }
        }

        bool free;
        public bool Free
        {
            get { return free; }
            set { SetFree(value); }
        }

        /// <summary>
        /// Only a change of value acts. Becoming free removes the sprite from the game's ignore
        /// sprites, and setting it back to false does not add it again.
        /// </summary>
        protected virtual void SetFree(bool value)
        {
            if (free != value)
            {
                free = value;

                if (free == true) 
                {
                    Globals.Game.RemoveFromIgnoreSprites(this);
                }
            }
        }

        public bool InActionSafeArea
        {
            get
            {
                // Tests only Position, the drawn centre, with inclusive bounds, so a sprite whose
                // edges stick out of the area still counts as inside.
                return Position.X >= Globals.ActionSafeArea.Left &&
                       Position.X <= Globals.ActionSafeArea.Right &&
                       Position.Y >= Globals.ActionSafeArea.Top &&
                       Position.Y <= Globals.ActionSafeArea.Bottom;
            }
        }

        public float DeathTime
        {
            get { return deathTime; }
            set { SetDeathTime(value); }
        }

        private void SetDeathTime(float value)
        {
            if (deathTime != value)
            {
                deathTime = value;
            }
        }        
        
        public Sprite()
        { }

        /// <summary>
        /// Initialize is not called, so no new ID is taken and the saved ID stands.
        /// </summary>
        public Sprite(SpriteSaveData saveData)
        {
            SetSaveData(saveData);
        }

        /// <summary>
        /// Each call takes a fresh ID. Position, Rotation, RotationRate, Life, Speed and the target
        /// object are not reset and keep any earlier values, though TargetID becomes -1.
        /// </summary>
        public virtual void Initialize()
        {
            ID = Globals.State.GetNextID();
            OwningPlayerID = -1;
            Gravity = false;
            Free = false;
            DieTime = -1;
            DeathTime = 100;
            Scale = 1;
            Age = 0;
            DelayTime = -1;
            MoveWhileDying = false;
            Targeted = false;
            FreeWhenOffScreen = true;
            Offscreen = false;
            Velocity = Vector2.Zero;
            Acceleration = Vector2.Zero;
            Visible = true;
            HasTarget = false;
            TargetID = -1;
            DisableMovement = false;
            Collidable = true;
            CollidablePlanet = true;
            PassedShield = false;
        }

        public SpriteSaveData GetSaveData()
        {
            SpriteSaveData saveData = new SpriteSaveData();
            saveData.ID = ID;
            // Read from the owning player object rather than the OwningPlayerID field.
            saveData.OwningPlayerID = (owningPlayer == null ? -1 : owningPlayer.ID);
            saveData.TargetID = TargetID;
            saveData.Position = Vector2SaveData.FromVector2(Position);
            saveData.Velocity = Vector2SaveData.FromVector2(Velocity);
            saveData.Acceleration = Vector2SaveData.FromVector2(Acceleration);
            saveData.Rotation = Rotation;
            saveData.RotationRate = RotationRate;
            saveData.Scale = Scale;
            saveData.DieTime = DieTime;
            saveData.DeathTime = DeathTime;
            saveData.Life = Life;
            saveData.Age = Age;
            saveData.Speed = Speed;
            saveData.DelayTime = DelayTime;
            saveData.Gravity = Gravity;
            saveData.Targeted = Targeted;
            saveData.Offscreen = Offscreen;
            saveData.Visible = Visible;
            saveData.FreeWhenOffScreen = FreeWhenOffScreen;
            saveData.MoveWhileDying = MoveWhileDying;
            saveData.HasTarget = HasTarget;
            // The only record of the runtime type: true for CometSprite and any type derived from
            // it.
            saveData.IsComet = this is CometSprite;
            saveData.DisableMovement = DisableMovement;
            saveData.Collidable = Collidable;
            saveData.CollidablePlanet = CollidablePlanet;
            saveData.PassedShield = PassedShield;

            return saveData;
        }

        /// <summary>
        /// Restores TargetID but not the target object. Free is set false last, so loading into a
        /// freed sprite brings it back.
        /// </summary>
        public void SetSaveData(SpriteSaveData saveData)
        {
            ID = saveData.ID;
            OwningPlayerID = saveData.OwningPlayerID;
            TargetID = saveData.TargetID;
            Position = saveData.Position.AsVector2();
            Velocity = saveData.Velocity.AsVector2();
            Acceleration = saveData.Acceleration.AsVector2();
            Rotation = saveData.Rotation;
            RotationRate = saveData.RotationRate;
            Scale = saveData.Scale;
            DieTime = saveData.DieTime;
            DeathTime = saveData.DeathTime;
            Life = saveData.Life;
            Age = saveData.Age;
            Speed = saveData.Speed;
            DelayTime = saveData.DelayTime;
            Gravity = saveData.Gravity;
            Targeted = saveData.Targeted;
            PassedShield = saveData.PassedShield;
            Offscreen = saveData.Offscreen;
            Visible = saveData.Visible;
            FreeWhenOffScreen = saveData.FreeWhenOffScreen;
            MoveWhileDying = saveData.MoveWhileDying;
            HasTarget = saveData.HasTarget;
            DisableMovement = saveData.DisableMovement;
            Collidable = saveData.Collidable;
            CollidablePlanet = saveData.CollidablePlanet;

            // A saved -1, or an ID no player holds now, leaves the sprite owned by
            // Globals.GameOwner.
            owningPlayer = Globals.PlayerManager.FindByID(OwningPlayerID);
            if (owningPlayer == null)
            {
                owningPlayer = Globals.GameOwner;
            }
            
            Free = false;
        }

        /// <summary>
        /// The ID is copied too, so both sprites then share it; the target object and Free are not
        /// copied.
        /// </summary>
        public void CopyFrom(Sprite sprite)
        {
            ID = sprite.ID;
            OwningPlayerID = sprite.OwningPlayerID;
            TargetID = sprite.TargetID;
            Position = sprite.Position;
            Velocity = sprite.Velocity;
            Acceleration = sprite.Acceleration;
            Rotation = sprite.Rotation;
            RotationRate = sprite.RotationRate;
            Scale = sprite.Scale;
            DieTime = sprite.DieTime;
            DeathTime = sprite.DeathTime;
            Life = sprite.Life;
            Age = sprite.Age;
            Speed = sprite.Speed;
            DelayTime = sprite.DelayTime;
            Gravity = sprite.Gravity;
            Targeted = sprite.Targeted;
            PassedShield = sprite.PassedShield;
            Offscreen = sprite.Offscreen;
            Visible = sprite.Visible;
            FreeWhenOffScreen = sprite.FreeWhenOffScreen;
            MoveWhileDying = sprite.MoveWhileDying;
            HasTarget = sprite.HasTarget;
            DisableMovement = sprite.DisableMovement;
            Collidable = sprite.Collidable;
            CollidablePlanet = sprite.CollidablePlanet;

            owningPlayer = Globals.PlayerManager.FindByID(OwningPlayerID);
            if (owningPlayer == null)
            {
                owningPlayer = Globals.GameOwner;
            }
        }

        public void PointAt(Vector2 position, float rotationOffset)
        {
            Vector2 diff = position - Position;

            // Atan of dy/dx lies between -90 and 90 degrees, and adding 180 when dx is negative
            // covers the left half. A target straight left (dx -10, dy 0) gives 0 + 180 degrees. A
            // dx of 0 divides to an infinity whose Atan is plus or minus 90 degrees, and a target
            // at the sprite's own position gives 0/0, a NaN rotation.
            Rotation = (float)Math.Atan(diff.Y / diff.X) + rotationOffset;
            if (diff.X < 0)
            {
                Rotation += MathHelper.ToRadians(180);
            }
        }

        public virtual void Update(GameTime gameTime)
        {
            // While DelayTime is 0 or more and Age is below it, the sprite neither moves nor runs
            // its dying countdown.
            if (DelayTime >= 0)
            {
                if (Age < DelayTime)
                {
                    return;
                }
            }

            if (DieTime >= 0)
            {
                DieTime += Globals.ElapsedTime;

                // With the default DeathTime of 100 the sprite is freed 100 seconds after DieTime
                // is set to 0. Freeing does not stop this frame's movement when MoveWhileDying is
                // set.
                if (DieTime >= DeathTime)
                {
                    Free = true;
                }

                if (!MoveWhileDying)
                {
                    return;
                }
            }

            if (!DisableMovement)
            {
                if (Gravity)
                {
                    // Pulls toward Constants.ScreenCenter with the same strength at every
                    // distance.
                    Vector2 force = Constants.ScreenCenter - Position;
                    force.Normalize();
                    force *= Constants.GravitationalAcceleration;
                    Velocity += force * Globals.ElapsedTime;
                }

                Position += Velocity * Globals.ElapsedTime;
            }
            
            Rotation += RotationRate * Globals.ElapsedTime;

            // One step each way keeps Rotation in 0 to 360 degrees as long as a frame's spin is
            // under a full turn.
            if (Rotation >= MathHelper.ToRadians(360))
            {
                Rotation -= MathHelper.ToRadians(360);
            }

            if (Rotation < 0)
            {
                Rotation += MathHelper.ToRadians(360);
            }

            if (FreeWhenOffScreen)
            {
                // Uses a 60-pixel margin past each edge, the same test IsOffScreen makes without
                // changing any state.
                if (Position.X <= -60 ||
                   Position.X >= (Constants.ScreenSize.X + 60) ||
                   Position.Y <= -60 ||
                   Position.Y >= (Constants.ScreenSize.Y + 60))
                {
                    Offscreen = true;
                    Free = true;
                }
            }
        }

        public bool IsOffScreen
        {
            get
            {
                return (Position.X <= -60 ||
                        Position.X >= (Constants.ScreenSize.X + 60) ||
                        Position.Y <= -60 ||
                        Position.Y >= (Constants.ScreenSize.Y + 60));
            }
        }
        public virtual void Draw(SpriteBatch spriteBatch, SpriteDefinition texture)
        {
            if (DelayTime >= 0)
            {
                if (Age < DelayTime)
                {
                    return;
                }
            }

            int width = texture.Bounds.Width;
            int height = texture.Bounds.Height;

            // Integer division rounds odd sizes down, so a sprite 15 pixels wide is centred at 7.
            Vector2 origin = new Vector2(width / 2, height / 2);

            Color color;

            if (DieTime >= 0)
            {
                // DieTime 25 of DeathTime 100 gives alpha 0.75, and the Min keeps the alpha at 0
                // rather than negative once DieTime passes DeathTime.
                float factor = 1 - Math.Min(DieTime / DeathTime, 1);

                color = new Color(1, 1, 1, factor);
            }
            else
            {
                color = Color.White;
            }

            spriteBatch.Draw(Globals.SpriteSheet.Texture,
                             Position,
                             texture.Bounds,
                             color,
                             Rotation,
                             origin,
                             Scale,
                             SpriteEffects.None,
                             0);
        }
    }
}
