/*
 * Loads the XACT engine and its banks, plays music and effect cues, and runs the fades that the
 * game drives through Globals.MusicState and the pause and stop calls. LoadContent must run before
 * any other call, because every volume, cue and Update step uses the engine and banks it creates.
 * Each Update ticks the engine. CheckMusicState then reacts to the music state, counts the delay
 * before an effects fade-out, and steps both fades. Effects fades act on the "Default" category
 * and music fades on the "Music" category. When a fade-out ends, the music is paused or freed, the
 * effects are paused or stopped, and the effects volume goes back to full.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace Guardian
{
	/// <summary>
	/// Handles all sound related operations.  
	/// </summary>
	public class SoundManager : GameComponent
	{
		private ContentManager soundContent;
		private AudioEngine audioEngine;
		private WaveBank waveBank;
		private SoundBank musicSoundBank;
		private SoundBank effectsSoundBank;
		private SoundBank interfaceEffectsSoundBank;

		private Cue music;
		private Cue logoMusic;
		private Cue tractorBeam;

		private float musicVolume;
		private float effectsVolume;
		/// <summary>
		/// Current point of the music fade, held between 0 and 1 once each fade step is clamped;
		/// CheckMusicState pushes it to the "Music" category.
		/// </summary>
		private float musicFadeVolume;
		private float musicFadeFinalVolume;
		/// <summary>
		/// The sign gives the fade direction: 1 fades in, -1 fades out, 0 is idle, and
		/// CheckMusicState only steps the fade while it is non-zero.
		/// </summary>
		private float musicFadeIncrement;
		/// <summary>
		/// A negative value means no effects fade-out is pending. PauseEffects and StopEffects set
		/// it to 0 and CheckMusicState adds elapsed time to it. Once it reaches 0.3 the fade-out
		/// starts and the value goes back to -1.
		/// </summary>
		private float effectsStopDelay;

		private float effectsFadeVolume;
		private float effectsFadeFinalVolume;
		/// <summary>
		/// Uses the same sign rule as musicFadeIncrement, but for the "Default" category.
		/// </summary>
		private float effectsFadeIncrement;
		/// <summary>
		/// Chooses what happens when an effects fade-out reaches zero: true pauses the "Default"
		/// category and false stops it.
		/// </summary>
		private bool pauseEffects;
		/// <summary>
		/// While this is set, SetEffectsVolume turns every requested volume into 0.
		/// </summary>
		private bool disableEffects;

		/// <summary>
		/// Set as soon as a pause is asked for, before the delayed fade has actually paused
		/// anything.
		/// </summary>
		public bool EffectsPaused
		{
			get;
			private set;
		}

		public SoundManager(Game game)
			: base(game)
		{
			this.soundContent = new ContentManager(game.Services);
			this.soundContent.RootDirectory = "Content";
		}

		public override void Initialize()
		{
			musicVolume = 1.0f;
			effectsVolume = 1.0f;
			// -1 means no pending effects stop; effectsFadeVolume is left at its default of 0.
			effectsStopDelay = -1.0f;
			// Music starts at full fade volume, so StartMusicFadeIn does nothing in the Playing
			// state until a fade-out has lowered it.
			musicFadeVolume = 1.0f;
			Globals.MusicState = MusicState.Stopped;

			base.Initialize();
		}

		/// <summary>
		/// Loads all of the sound content.
		/// </summary>
		public void LoadContent()
		{
			this.audioEngine = new AudioEngine("Content\\Audio\\GuardianAudio.xgs");
			this.waveBank = new WaveBank(audioEngine, "Content\\Audio\\Wave Bank.xwb");
			this.musicSoundBank = new SoundBank(audioEngine, "Content\\Audio\\Music.xsb");
			this.effectsSoundBank = new SoundBank(audioEngine, "Content\\Audio\\Effects.xsb");
			this.interfaceEffectsSoundBank = new SoundBank(audioEngine, "Content\\Audio\\InterfaceEffects.xsb");
			// The interface category is set to full once here, and nothing in this class fades or
			// pauses it.
			audioEngine.GetCategory("InterfaceEffects").SetVolume(1.0f);
		}
        
        /// <summary>
        /// Sets the current music volume.
        /// </summary>
        public void SetMusicVolume(float value)
        {
			// The engine is only called when the value changes; musicVolume starts at 1, so asking
			// for 1 before any fade does nothing.
			if (this.musicVolume != value)
			{
				this.musicVolume = value;
				this.audioEngine.GetCategory("Music").SetVolume(this.musicVolume);
			}
        }

        /// <summary>
        /// Sets the current sound effects volume.
        /// </summary>
        public void SetEffectsVolume(float value)
        {
			if (this.disableEffects == true)
			{
				value = 0.0f;
			}
			
			if (this.effectsVolume != value)
			{
				this.effectsVolume = value;
                this.audioEngine.GetCategory("Default").SetVolume(this.effectsVolume);
			}
        }

		/// <summary>
		/// Enable playing of all sound effects.
		/// </summary>
		public void EnableEffects()
		{
			// The flag is cleared before the volume call, because otherwise SetEffectsVolume would
			// turn the 1 back into 0.
			this.disableEffects = false;
			this.SetEffectsVolume(1.0f);
		}

		/// <summary>
		/// Disable playing of all sound effects.
		/// </summary>
		public void DisableEffects()
		{
			this.SetEffectsVolume(0.0f);
			this.disableEffects = true;
		}

		public void StopEffects()
		{
			// Clearing pauseEffects makes the delayed fade-out stop the category instead of
			// pausing it; the fade begins once effectsStopDelay reaches 0.3.
			this.pauseEffects = false;
			this.EffectsPaused = false;
			this.effectsStopDelay = 0.0f;
		}

		public void PauseEffectsNow()
		{
			// Pauses at once with no fade and leaves pauseEffects and the stop delay untouched.
			this.audioEngine.GetCategory("Default").Pause();
			this.EffectsPaused = true;
		}

		public void PauseEffects()
		{
			// Ignored when already paused, so repeated calls don't restart the 0.3 delay.
			if (this.EffectsPaused == false)
			{
				this.pauseEffects = true;
				this.EffectsPaused = true;
				this.effectsStopDelay = 0.0f;
			}
		}

		public void ResumeEffects()
		{
			if (this.EffectsPaused == true)
			{
				this.EffectsPaused = false;
				// pauseEffects stays set, so a later fade-out pauses rather than stops unless
				// StopEffects clears it.
				this.pauseEffects = true;
				this.StartEffectsFadeIn();
				// The volume drops to 0 before the category resumes, so paused sounds come back
				// silent and the fade-in raises them over later ticks.
				this.SetEffectsVolume(0.0f);
				this.audioEngine.GetCategory("Default").Resume();
			}
		}
		
		#region General sound effect methods
		
		/// <summary>
		/// Fetches the soundtrack cue once and reuses it until FreeMusicCue clears the field.
		/// </summary>
		public Cue GetMusicCue()
		{
			if (music == null)
			{
				music = musicSoundBank.GetCue("Soundtrack");
			}
			
			return music;
		}
		
		public void FreeMusicCue()
		{
			if (this.music != null)
			{
				if (this.music.IsPlaying)
				{
					this.music.Stop(0);
				}
				// Disposed and cleared so that the next GetMusicCue fetches a new cue.
				this.music.Dispose();
				this.music = null;
			}// if
		}// FreeMusicCue

        public void SetMusicState(MusicState state)
        {
			// When music is turned off in the owner's preferences, every requested state becomes
			// Stopped; with no GameOwner the state is kept as given.
			if (Globals.GameOwner != null && Globals.GameOwner.Preferences.MusicEnabled == false)
			{
				state = MusicState.Stopped;
			}
            Globals.MusicState = state;
        }
       
        /// <summary>
        /// Retrieves a Cue from the sound bank based on its name.
        /// </summary>
        public Cue GetCue(string cueName)
        {
			// Each call returns a new cue from the effects bank, which the caller must keep in
			// order to stop it later.
			return effectsSoundBank.GetCue(cueName);
        }

        public void PlaySound(Cue cue)
        {
			cue.Play();
        }

		/// <summary>
		/// Stops a currently playing sound effect.  Use this to stop looping sounds.
		/// </summary>
		public void StopSound(Cue cue)
		{
			if (cue != null)
			{
				cue.Stop(0);
			}
		}

        public void PlaySound(string cueName)
        {
            // PlayCue returns no cue, so these sounds can't be stopped one at a time, only through
            // their category.
            effectsSoundBank.PlayCue(cueName);
        }

		public void PlayLogoMusic()
		{
			// The cue is kept so that StopLogoMusic can stop it.
			this.logoMusic = GetCue("AlvaVio Logo");
			this.logoMusic.Play();
		}

		public void StopLogoMusic()
		{
			// The field is only cleared when the cue was still playing.
			if (this.logoMusic != null && this.logoMusic.IsPlaying)
			{
				this.logoMusic.Stop(0);
				this.logoMusic = null;
			}
		}

        #endregion
		
		#region Game specific sound effect methods
		
        public void PlayMenuClickSound()
        {
			// Played from the interface bank, not the effects bank.
			this.interfaceEffectsSoundBank.PlayCue("MenuClick");
        }
        
        public void PlayDeniedSound()
        {
            PlaySound("denied");
        }

        public void PlayCyclePrimarySound()
        {
            PlaySound("PrimarySelect");
        }

        public void PlayCycleSecondarySound()
        {
            PlaySound("SecondarySelect");
		}

		public void PlayPowerupSpawnSound()
		{
			PlaySound("PowerupSpawn");
		}

		public void PlayInventoryAddSound()
		{
			PlaySound("InventoryAdd");
		}

		public void PlayGameOverSound()
		{
			PlaySound("GameOver");
		}

		public void PlayProjectileShieldHitSound()
		{
			PlaySound("ForceFieldHit");
		}

		public void PlayTractorBeamSound()
		{
			// Each call replaces the stored cue with a new one, and StopTractorBeamSound only
			// reaches the latest one.
			this.tractorBeam = GetCue("TractorBeam1");
			PlaySound(this.tractorBeam);
		}

		public void StopTractorBeamSound()
		{
			// Skips a cue that was never made or has already been disposed.
			if (this.tractorBeam != null && !this.tractorBeam.IsDisposed)
			{
				StopSound(this.tractorBeam);
			}
		}

		public void PlayRocketStartSound()
		{
			PlaySound("locking cannon");
		}

		public void PlayBigGunSound()
		{
			PlaySound("BigGun");
		}

		public void PlayLaunchSound()
		{
			PlaySound("Launch1");
		}

		#endregion

		#region Music and Effect fading methods

		public void StartEffectsFadeIn()
		{
			// Cancels any pending delayed fade-out.
			this.effectsStopDelay = -1.0f;
			
			// A fade-in that is already under way is left alone; from idle or from a fade-out, the
			// fade restarts at volume 0.
			if (this.effectsFadeIncrement <= 0.0f)
			{
				this.effectsFadeVolume = 0.0f;
				this.effectsFadeFinalVolume = 1.0f;
				this.effectsFadeIncrement = 1.0f;
			}
		}

		public void StartEffectsFadeOut()
		{
			this.effectsStopDelay = -1.0f;
			
			// Continues from the current effectsFadeVolume rather than resetting it. That value is
			// 1 after a completed fade-in, but 0 before any fade-in has run, and in that case the
			// fade-out ends on the next step.
			if (this.effectsFadeIncrement >= 0.0f)
			{
				this.effectsFadeFinalVolume = 0.0f;
				this.effectsFadeIncrement = -1.0f;
			}
		}

		public void StartMusicFadeIn()
		{
			// Continues from the current musicFadeVolume; for example, reversing a fade-out at 0.4
			// climbs from 0.4. At volume 1 with no fade running it does nothing, which lets the
			// Playing state call it every tick.
			if (this.musicFadeIncrement < 0.0f || this.musicFadeVolume < 1.0f)
			{
				this.musicFadeFinalVolume = 1.0f;
				this.musicFadeIncrement = 1.0f;
			}
		}

		public void StartMusicFadeOut()
		{
			// musicFadeVolume never goes below 0, so this always re-arms the fade-out. In the
			// Stopped state that repeats each tick, and each finish calls FreeMusicCue, which does
			// nothing once the cue is null.
			if (this.musicFadeIncrement > 0.0f || this.musicFadeVolume >= 0.0f)
			{
				this.musicFadeFinalVolume = 0.0f;
				this.musicFadeIncrement = -1.0f;
			}
		}
		#endregion

		#region Update methods

		private void CheckMusicState()
		{
			// Catches music being turned off in preferences while no fade is running, and moves
			// the state to Stopped so the music fades out.
			if (Globals.GameOwner != null &&
				Globals.GameOwner.Preferences.MusicEnabled == false &&
				Globals.MusicState != MusicState.Stopped &&
				this.musicFadeIncrement == 0.0f)
			{
				this.SetMusicState(MusicState.Stopped);
			}

			// The count rises by elapsed time each tick; once ticks totalling at least 0.3 have
			// passed, StartEffectsFadeOut resets it to -1 and the fade begins.
			if (this.effectsStopDelay >= 0)
			{
				this.effectsStopDelay += Globals.ElapsedTime;
				if (this.effectsStopDelay >= 0.3f)
				{
					this.StartEffectsFadeOut();
				}
			}

			//Check to see what is going on with the background sound and handle it...
			switch (Globals.MusicState)
			{
				case MusicState.Playing:
					{
						try
						{
							// Fetches or reuses the cue every tick; if fetching or playing throws,
							// the field is cleared and the next tick tries again.
							this.GetMusicCue();
							this.StartMusicFadeIn();
							if (!music.IsPlaying)
							{
								music.Play();
							}
						}
						catch
						{
							this.music = null;
						}
					}
					break;

				case MusicState.Paused:
					//If the song is playing, fade it out; it is paused once the fade completes...
					if (this.music != null)
					{
						if (this.music.IsPlaying)
						{
							StartMusicFadeOut();
						}
					}
					break;

				case MusicState.Resumed:
					//If the cue is there and paused, then fade in and resume; if it is still
					//playing, a pause fade-out still running is turned back into a fade-in
					//(StartMusicFadeIn does nothing once the music is at full volume)...
					if (this.music != null)
					{
						if (this.music.IsPaused)
						{
							StartMusicFadeIn();
							// The fade-in continues from the volume the pause fade left, normally
							// 0, so the song rises back over ticks totalling 2.
							this.music.Resume();
						}
						else
						{
							StartMusicFadeIn();
						}
					}
					break;

				case MusicState.Stopped:
					//Fade out; the song is freed once the fade completes...
					this.StartMusicFadeOut();
					break;

			}// switch

			//Check the effects fade state...
			if (this.effectsFadeIncrement != 0.0f)
			{
				// Effects move 5 per unit of elapsed time, so a full fade takes 0.2; for example,
				// steps of 0.05 change the volume by 0.25 per tick.
				this.effectsFadeVolume += this.effectsFadeIncrement * 5.0f * Globals.ElapsedTime;

				//Update the effects volume...
				if (this.effectsFadeVolume >= 0.0f && this.effectsFadeVolume <= 1.0f)
				{
					this.SetEffectsVolume(this.effectsFadeVolume);
				}

				if (this.effectsFadeVolume > 1.0f)
				{
					this.effectsFadeVolume = 1.0f;
					this.effectsFadeIncrement = 0.0f;
				}
				else if (this.effectsFadeVolume < 0.0f)
				{
					this.effectsFadeVolume = 0.0f;
					this.effectsFadeIncrement = 0.0f;

					if (this.pauseEffects == true)
					{
						AudioCategory effectsCategory = this.audioEngine.GetCategory("Default");
						effectsCategory.Pause();
					}
					else
					{
						AudioCategory effectsCategory = this.audioEngine.GetCategory("Default");
						effectsCategory.Stop(0);
					}

					// The volume goes back to full after the category is paused or stopped, so new
					// effects can be heard again; while effects are disabled it stays at 0.
					this.SetEffectsVolume(1.0f);
				}
			}

			//Check the music fade state...
			if (this.musicFadeIncrement != 0.0f)
			{
				// Music moves 0.5 per unit of elapsed time, so a full fade takes 2; for example,
				// steps of 0.05 change the volume by 0.025 per tick.
				this.musicFadeVolume += this.musicFadeIncrement * 0.5f * Globals.ElapsedTime;

				//Update the music volume...
				if (this.musicFadeVolume >= 0.0f && this.musicFadeVolume <= 1.0f)
				{
					this.SetMusicVolume(this.musicFadeVolume);
				}

				if (this.musicFadeVolume > 1.0f)
				{
					this.musicFadeVolume = 1.0f;
					this.musicFadeIncrement = 0.0f;
				}
				else if (this.musicFadeVolume < 0.0f)
				{
					this.musicFadeVolume = 0.0f;
					this.musicFadeIncrement = 0.0f;
					// A finished fade-out pauses or frees the song depending on the state at that
					// moment; in any other state nothing more happens here.
					if (Globals.MusicState == MusicState.Paused)
					{
						this.music.Pause();
					}
					else if (Globals.MusicState == MusicState.Stopped)
					{
						this.FreeMusicCue();
					}
				}
			}
		}

		/// <summary>
		/// Update
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Update(GameTime gameTime)
		{
			//Update the XACT audio engine...
			audioEngine.Update();

			//Check the current state of the music and effects to handle changes...
			CheckMusicState();

			base.Update(gameTime);
		}

		#endregion
	}//class
}//namespace
