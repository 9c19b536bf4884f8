/*
 * A guided missile launched from just above the screen center along
 * Globals.State.MissileLaunchAngle. It coasts under gravity, locks on one second after launch,
 * ignites a little later and steers toward the target position captured at launch until its fuel
 * runs out. Update moves it through these stages using Age, ignitionTime and fuelTime, attaches a
 * smoke trail and launch sound at ignition, and copies its position, rotation and engine state
 * into the trail every frame so the trail follows it. Becoming Free or running out of fuel goes
 * through ClearTarget, which detaches the trail, starts both dying and stops the sound. After
 * loading from MissileSaveData, RestoreState must be called to reattach the trail and sound for a
 * missile whose engines were on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using AlvaVio.Sprites;

namespace Guardian
{
	public class NuclearMissileSprite : Sprite
	{
		/// <summary>
		/// Copied from the target once in Initialize and not updated afterward, so the missile
		/// flies to where the target was.
		/// </summary>
		public Vector2 interceptPosition;
		private Vector2 goalVelocity;
		private Vector2 acceleration;
		/// <summary>
		/// Grows only while the engines are on; it is compared with 4.25 for the sound and with
		/// MissileFuelTime for burnout.
		/// </summary>
		private float fuelTime;
		/// <summary>
		/// Starts at -1 and is reset to 0 or 0.8 at lock-on; the engines ignite when it reaches 1.
		/// </summary>
		private float ignitionTime;
		private bool outOfFuel;
		public bool enginesOn;
		/// <summary>
		/// Holds enginesOn as it was at the start of the latest Update, so callers can see when the
		/// engines switch on or off.
		/// </summary>
		public bool EnginesWereOn;
		
		// not saved
		private float lastAge;
		private float lastIgnitionTime;
		/// <summary>
		/// The launch cue from PlayRocketLaunchSound; StopRocketLaunchSound stops it and Initialize
		/// disposes it.
		/// </summary>
		private Cue effect;
		
		public SmokeTrailSprite smokeTrail;
		
		public NuclearMissileSprite(MissileSaveData saveData) : base(saveData.SpriteData)
		{
			this.interceptPosition = saveData.InterceptPosition.AsVector2();
			this.goalVelocity = saveData.GoalVelocity.AsVector2();
			this.acceleration = saveData.Acceleration.AsVector2();
			this.fuelTime = saveData.FuelTime;
			this.ignitionTime = saveData.IgnitionTime;
			this.outOfFuel = saveData.OutOfFuel;
			this.enginesOn = saveData.EnginesOn;
		}
		
		public MissileSaveData GetSaveData()
		{
			MissileSaveData saveData = new MissileSaveData();
			saveData.SpriteData = base.GetSaveData();
			saveData.InterceptPosition = Vector2SaveData.FromVector2(this.interceptPosition);
			saveData.GoalVelocity = Vector2SaveData.FromVector2(this.goalVelocity);
			saveData.Acceleration = Vector2SaveData.FromVector2(this.acceleration);
			saveData.FuelTime = this.fuelTime;
			saveData.IgnitionTime = this.ignitionTime;
			saveData.OutOfFuel = this.outOfFuel;
			saveData.EnginesOn = this.enginesOn;
			return saveData;
		}

		public void PlayRocketLaunchSound()
		{
			effect = Globals.SoundManager.GetCue("rocket_launch");
			Globals.SoundManager.PlaySound(effect);
		}
		
		public void StopRocketLaunchSound()
		{
			Globals.SoundManager.StopSound(effect);
		}
		
		public void PlayTrackingSound()
		{
			Globals.SoundManager.PlaySound("tracking_beep");
		}
		
		/// <summary>
		/// Repeated calls with the same value do nothing, and the target is cleared only on a
		/// change to free.
		/// </summary>
		protected override void SetFree(bool value)
		{
			if (this.Free == value)
				return;
			
			base.SetFree(value);
			
			if (this.Free)
			{
				ClearTarget(false);
			}
		}
		
		/// <summary>
		/// moveWhileDying is true when fuel runs out, so the spent missile keeps drifting while it
		/// dies, and false when it is freed. The trail is handed off with its own 5-unit death
		/// timer and then released.
		/// </summary>
		private void ClearTarget(bool moveWhileDying)
		{
			this.HasTarget = false;
			
			if (this.smokeTrail != null)
			{
				this.smokeTrail.DeathTime = 5f;
				this.smokeTrail.DieTime = 0f;
				this.smokeTrail = null;
			}
			this.DieTime = 0f;
			this.DeathTime = 5f;
			this.MoveWhileDying = moveWhileDying;
			StopRocketLaunchSound();
		}

		public NuclearMissileSprite()
		{
		}

		public override void Initialize()
		{
			base.Initialize();
			
			// set intercept position
			Vector2 trajectory = new Vector2(0f, -1f);
			// Turns the straight-up vector (0, -1) by the launch angle.
			trajectory = Vector2.Transform(trajectory, Matrix.CreateRotationZ(Globals.State.MissileLaunchAngle));
			this.Position = Constants.ScreenCenter;
			this.Position.Y -= 0.01f;
			this.Velocity = trajectory * Constants.MissileLaunchSpeed;
			// Atan only spans -90 to 90 degrees, so a leftward trajectory gets an extra half turn.
			this.Rotation = (float)Math.Atan(trajectory.Y / trajectory.X);
			if (trajectory.X < 0f)
				this.Rotation += MathHelper.ToRadians(180f);
			
			interceptPosition = OwningPlayer.Target.Position;

			this.Gravity = true;
			this.DeathTime = 16.0f;
			// -1 keeps ignition from happening before lock-on resets this value.
			this.ignitionTime = -1f;
			this.outOfFuel = false;
			this.enginesOn = false;
			this.fuelTime = 0f;
			this.HasTarget = false;
			
			if (this.effect != null)
				this.effect.Dispose();
			this.effect = null;
		}
		
		public void RestoreState()
		{
			if (this.enginesOn)
			{
				Globals.ProjectileManager.AssignSmokeTrail(this);
				PlayRocketLaunchSound();
			}
		}
		
		private void ChaseTarget()
		{
			Vector2 difference;
			float goalAngle;
			float angleDifference;

			#region Adjust Direction
			{
				// The desired velocity points straight at the intercept position with a length of
				// 300.
				difference = interceptPosition - this.Position;
			  goalAngle = (float)Math.Atan2(difference.Y, difference.X);
			  goalVelocity = new Vector2((float)Math.Cos(goalAngle), (float)Math.Sin(goalAngle));
			  goalVelocity.Normalize();
			  goalVelocity *= 300f;
			}

			#region Adjust Angle
			{
				// Turns toward the velocity change still needed rather than toward the target
				// itself, at MissileTurnRate, and only when the wrapped difference is more than
				// 0.1 radians, which leaves a dead band so the heading does not jitter.
				difference = goalVelocity - this.Velocity;
				goalAngle = (float)Math.Atan2(difference.Y, difference.X);
				angleDifference = Tools.WrapAngle(goalAngle - this.Rotation);
				if (angleDifference > 0.1f)
				{
					this.Rotation += (Constants.MissileTurnRate * Globals.ElapsedTime);
				}
				else if (angleDifference < -0.1f)
				{
					this.Rotation -= (Constants.MissileTurnRate * Globals.ElapsedTime);
				}
			}
			#endregion

			#region Adjust Velocity
			{
				// Thrust always acts along the current heading, and the resulting speed is capped
				// at MissileMaxSpeed.
				acceleration = new Vector2((float)Math.Cos(this.Rotation), (float)Math.Sin(this.Rotation));
				acceleration.Normalize();
				acceleration *= Constants.MissileAcceleration;

				this.Velocity += (acceleration * Globals.ElapsedTime);
				if (this.Velocity.Length() > Constants.MissileMaxSpeed)
				{
					this.Velocity.Normalize();
					this.Velocity *= Constants.MissileMaxSpeed;
				}
			}
			#endregion

			#endregion
		}
		
		public override void Update(GameTime gameTime)
		{
			this.EnginesWereOn = this.enginesOn;
			
			this.lastAge = Age;
			this.lastIgnitionTime = ignitionTime;
			Age += Globals.ElapsedTime;
			ignitionTime += Globals.ElapsedTime;
			if (enginesOn)
				fuelTime += Globals.ElapsedTime;
			
			// Locks on when Age reaches 1, unless fuel is already spent. If Age crossed 1 in this
			// frame, ignitionTime starts at 0 and ignition follows one unit later; if Age was
			// already past 1, it starts at 0.8 and ignition follows 0.2 later.
			if (this.Age >= 1f && (!this.HasTarget) && (!outOfFuel))
			{
				this.HasTarget = true;
				PlayTrackingSound();
				if (this.lastAge < 1f)
				{
					ignitionTime = 0f;
				}
				else
				{
					ignitionTime = 0.8f;
				}
			}
			
			if (this.HasTarget && ignitionTime >= 1f && !enginesOn)
			{
				Globals.ProjectileManager.AssignSmokeTrail(this);
				PlayRocketLaunchSound();
				enginesOn = true;
			}
			
			if (enginesOn)
			{
				// The launch sound stops at 4.25 units of burn, whatever MissileFuelTime is.
				if (fuelTime >= 4.25f)
					StopRocketLaunchSound();
				
				if (fuelTime >= Constants.MissileFuelTime)
				{
					outOfFuel = true;
			  	enginesOn = false;
			  	
			  	// don't die immediately when fuel runs out
					ClearTarget(true);
				}
				
				// Steering only runs while the target is held and the engines did not just burn
				// out.
				if (this.HasTarget && enginesOn)
					ChaseTarget();
			}
			
			base.Update(gameTime);
			
			// Runs after base.Update so a missile freed this frame explodes, but only if it is on
			// screen.
			if (this.Free && !this.Offscreen)
			{
				Globals.Game.SpawnExplosion(this.Position, false);
			}
			
			// Copies the missile's state into the trail after the move so the flame and smoke line
			// up with where the missile is drawn.
			if (smokeTrail != null)
			{
				this.smokeTrail.Age = this.Age;
				this.smokeTrail.Position = this.Position;
				this.smokeTrail.Rotation = this.Rotation;
				
				this.smokeTrail.FuelTime = this.fuelTime;
				this.smokeTrail.EnginesOn = this.enginesOn;
				this.smokeTrail.IgnitionTime = this.ignitionTime;
			}
		}

		public override void Draw(SpriteBatch spriteBatch, SpriteDefinition projectileTexture)
		{
			int width = projectileTexture.Bounds.Width;
			int height = projectileTexture.Bounds.Height;
			
			Vector2 center = new Vector2(width / 2, height / 2);
			
			// Draws at a fixed 24 by 12 size, while the origin is still taken from the source
			// region's own size.
			width = 24;
			height = 12;
			
			Rectangle destRect = new Rectangle((int)Math.Round(this.Position.X, 0), (int)Math.Round(this.Position.Y, 0), width, height);
			spriteBatch.Draw(Globals.SpriteSheet.Texture, destRect, projectileTexture.Bounds, Color.White, Rotation, center, SpriteEffects.None, 0);
		}
	}
}
