/*
 * Drives loading and saving of preferences, high scores and saved games through a polled state
 * machine. Callers request work with BeginLoadData or BeginSaveData, and Update, called every
 * frame, advances device selection, then loading, then saving. Device selection opens the system
 * storage selector and finishes in an asynchronous callback. Loads and saves run on LoadDataThread
 * and SaveDataThread objects whose ThreadComplete value Update checks each frame. A save builds a
 * snapshot of the live game when it is requested; once the save ends, that snapshot becomes the
 * in-memory saved game for its mode, which the Restore methods later push back into the global
 * game objects.
 */
using System;
using System.Collections.Generic;
using AlvaVio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Highscores;
namespace Guardian
{
	public class StorageManager
	{
		/// <summary>
		/// The device chosen in the selector. It is null until a selection succeeds, and it is set
		/// back to null on reset, on a new selection and after a load or save error, which makes
		/// CheckDevice fail and sends the next request back through selection.
		/// </summary>
		StorageDevice storageDevice;
		DeviceSelectState deviceSelectState;
		public DeviceSelectState SelectingState
		{
			get
			{
				  return deviceSelectState;
			}
		}
		LoadingState loadingState;
		SavingState savingState;
		LoadDataThread loadDataThread;
		SaveDataThread saveDataThread;
		string playerName;
		/// <summary>
		/// Saved games and planet texture bytes held in memory for each mode, filled by a finished
		/// load and replaced or cleared by a finished save.
		/// </summary>
		SavedGame gameSingle;
		SavedGame gameCooperative;
		byte[] planetDataSingle;
		byte[] planetDataCooperative;
		/// <summary>
		/// Snapshot built by the latest BeginSaveData that wrote game data. It is null when that
		/// save wrote none, so UpdateGameData leaves the held games alone.
		/// </summary>
		SavedGame saveGame;
		byte[] savePlanetData;
		public SavingState SavingState
		{
			get
			{
				return savingState;
			}
			set
			{
				savingState = value;
			}
		}
		public LoadingState LoadingState
		{
			get
			{
				return loadingState;
			}
			set
			{
				loadingState = value;
			}
		}
		bool wasConnected = false;
		/// <summary>
		/// Connection state seen on the last frame in which loading and saving were both finished,
		/// so a disconnect is reported on the frame it first appears.
		/// </summary>
		bool previousConnected = false;
		public StorageManager()
		{
		}
		/// <summary>
		/// Initializes the storage manager.
		/// </summary>
		public void Initialize()
		{
			Reset();
		}
		/// <summary>
		/// Resets the storage manager.
		/// </summary>
		public void Reset()
		{
			// Returns every state to idle and forgets the device, so the next load or save request
			// starts with a fresh device selection.
			storageDevice = null;
			this.deviceSelectState = DeviceSelectState.None;
			loadingState = LoadingState.None;
			SavingState = SavingState.None;
		}
		/// <summary>
		/// Returns true if the storage device is valid and connected, false if neither.
		/// </summary>
		private bool CheckDevice()
		{
			if (storageDevice == null)
			{
				return false;
			}
			if (!storageDevice.IsConnected)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Gets the preferences container name.
		/// </summary>
		public string GetPreferencesContainerName()
		{
			// playerName is taken from the owner's gamertag when the selector opens, and it is
			// empty when no gamer is signed in at that index; in that case the shared container
			// name is used alone.
			if (playerName == "")
			{
				return DataConstants.PreferencesContainerName;
			}
			return DataConstants.PreferencesContainerName + " - " + playerName;
		}
		/// <summary>
		/// Gets all non-free MissileSpriteSaveData from the passed in list of sprites.
		/// </summary>
		private List<MissileSaveData> GetSpriteSaveData(List<MissileSprite> sprites)
		{
			// Only sprites not marked Free are saved, so pool slots not in use are dropped and a
			// restore adds back just the sprites that were in play. The overloads differ only by
			// the list's element type, which picks the save-data type returned.
			List<MissileSaveData> data = new List<MissileSaveData>();
			foreach (MissileSprite sprite in sprites)
			{
				if (!sprite.Free)
				{
					data.Add(sprite.GetSaveData());
				}
			}
			return data;
		}
		/// <summary>
		/// Gets all non-free MissileSpriteSaveData from the passed in list of sprites.
		/// </summary>
		private List<MissileSaveData> GetSpriteSaveData(List<NuclearMissileSprite> sprites)
		{
			List<MissileSaveData> data = new List<MissileSaveData>();
			foreach (NuclearMissileSprite sprite in sprites)
			{
				if (!sprite.Free)
				{
					data.Add(sprite.GetSaveData());
				}
			}
			return data;
		}
		/// <summary>
		/// Gets all non-free ProjectileSpriteSaveData from the passed in list of sprites.
		/// </summary>
		private List<ProjectileSaveData> GetSpriteSaveData(List<ProjectileSprite> sprites)
		{
			List<ProjectileSaveData> data = new List<ProjectileSaveData>();
			foreach (ProjectileSprite sprite in sprites)
			{
				if (!sprite.Free)
				{
					data.Add(sprite.GetSaveData());
				}
			}
			return data;
		}
		/// <summary>
		/// Gets all non-free SpriteSaveData from the passed in list of sprites.
		/// </summary>
		private List<SpriteSaveData> GetSpriteSaveData(List<TractorBeamSprite> sprites)
		{
			List<SpriteSaveData> data = new List<SpriteSaveData>();
			// Elements are read as base Sprite, so the list holds SpriteSaveData, matching the
			// TractorBeams field it fills.
			foreach (Sprite sprite in sprites)
			{
				if (!sprite.Free)
				{
					data.Add(sprite.GetSaveData());
				}
			}
			return data;
		}
		/// <summary>
		/// Gets all non-free PowerupSpriteSaveData from the passed in list of sprites.
		/// </summary>
		private List<PowerupSaveData> GetSpriteSaveData(List<PowerupSprite> sprites)
		{
			List<PowerupSaveData> data = new List<PowerupSaveData>();
			foreach (PowerupSprite sprite in sprites)
			{
				if (!sprite.Free)
				{
					data.Add(sprite.GetSaveData());
				}
			}
			return data;
		}
		/// <summary>
		/// Gets all non-free ScoreSpriteSaveData from the passed in list of sprites.
		/// </summary>
		private List<ScoreSpriteSaveData> GetSpriteSaveData(List<ScoreSprite> sprites)
		{
			List<ScoreSpriteSaveData> data = new List<ScoreSpriteSaveData>();
			foreach (ScoreSprite sprite in sprites)
			{
				if (!sprite.Free)
				{
					data.Add(sprite.GetSaveData());
				}
			}
			return data;
		}
		/// <summary>
		/// Gets all non-free SpriteSaveData from the passed in list of sprites.
		/// </summary>
		private List<SpriteSaveData> GetSpriteSaveData(List<Sprite> sprites)
		{
			List<SpriteSaveData> data = new List<SpriteSaveData>();
			foreach (Sprite sprite in sprites)
			{
				if (!sprite.Free)
				{
					data.Add(sprite.GetSaveData());
				}
			}
			return data;
		}
		/// <summary>
		/// Restores game owner's cooperative save game data, if cooperative saved game data exists.
		/// </summary>
		public void RestoreCooperativeSaveGameData()
		{
			RestoreSaveGameData(gameCooperative, planetDataCooperative);
		}
		/// <summary>
		/// Restores game owner's single save game data, if single saved game data exists.
		/// </summary>
		public void RestoreSingleSaveGameData()
		{
			RestoreSaveGameData(gameSingle, planetDataSingle);
		}
		/// <summary>
		/// Restores the passed in save game data and planet texture data.
		/// </summary>
		private void RestoreSaveGameData(SavedGame game, byte[] planetData)
		{
			// game and its lists are dereferenced without null checks, so callers must first see
			// the matching SavedGame...Exists flag set. Each manager's list is cleared or reset
			// before the saved entries are added, so nothing from the current play mixes with the
			// restored one. Players are not restored here; RestorePreviousPlayerData handles
			// cooperative players.
			Globals.State = game.State;
			Globals.GameOwner.SetSaveData(game.GameOwnerData);
			Globals.Satellite.SetSaveData(game.SatelliteData);
			Globals.Ship.SetSaveData(game.Ship);
			Globals.BigGunShader.SetSaveData(game.BigGun);
			Globals.ShockwaveShader.SetSaveData(game.Shockwave);
			Globals.AsteroidManager.Sprites.Clear();
			foreach (SpriteSaveData sprite in game.Asteroids)
			{
				Globals.AsteroidManager.AddSavedAsteroid(sprite);
			}
			Globals.ProjectileManager.ProjectileSprites.Clear();
			foreach (ProjectileSaveData sprite in game.Projectiles)
			{
				Globals.ProjectileManager.AddSavedProjectile(sprite);
			}
			Globals.ProjectileManager.EnemyProjectileSprites.Clear();
			foreach (ProjectileSaveData sprite in game.EnemyProjectiles)
			{
				Globals.ProjectileManager.AddSavedEnemyProjectile(sprite);
			}
			// Smoke trails are cleared but not refilled, since BuildSaveGameData does not store
			// them.
			Globals.ProjectileManager.SmokeTrailSprites.Clear();
			Globals.ProjectileManager.MissileSprites.Clear();
			foreach (MissileSaveData sprite in game.Missiles)
			{
				Globals.ProjectileManager.AddSavedMissile(sprite);
			}
			Globals.ProjectileManager.NuclearMissileSprites.Clear();
			foreach (MissileSaveData sprite in game.NuclearMissiles)
			{
				Globals.ProjectileManager.AddSavedNuclearMissile(sprite);
			}
			Globals.PowerupManager.PowerupSprites.Clear();
			foreach (PowerupSaveData sprite in game.Powerups)
			{
				Globals.PowerupManager.AddSavedPowerup(sprite);
			}
			Globals.TractorBeamManager.TractorBeamSprites.Clear();
			foreach (SpriteSaveData sprite in game.TractorBeams)
			{
				Globals.TractorBeamManager.AddSavedTractorBeam(sprite);
			}
			// Explosion state is emptied with Reset, and both live and scheduled explosions are
			// added only after it.
			Globals.ExplosionManager.Reset();
			foreach (ExplosionSaveData sprite in game.Explosions)
			{
				Globals.ExplosionManager.AddSavedExplosion(sprite);
			}
			foreach (ScheduledExplosionData data in game.ScheduledExplosions)
			{
				Globals.ExplosionManager.AddSavedScheduledExplosion(data);
			}
			Globals.ScoreSpriteManager.Reset();
			foreach (ScoreSpriteSaveData sprite in game.ScoreSprites)
			{
				Globals.ScoreSpriteManager.AddSavedScoreSprite(sprite);
			}
			// The texture is set from the bytes read out of crateredPlanetTexture when the game
			// was saved.
			Globals.Planet.SetPlanetTexture(planetData);
		}
		/// <summary>
		/// Snapshots the whole live game into saveGame and savePlanetData on the calling thread,
		/// before any save thread starts. The mode is Cooperative when MaxPlayers is above 1, and
		/// it later decides which held game the snapshot replaces.
		/// </summary>
		private void BuildSaveGameData()
		{
			saveGame = new SavedGame();
			if (Globals.MaxPlayers > 1)
			{
				saveGame.GameMode = GameMode.Cooperative;
			}
			else
			{
				saveGame.GameMode = GameMode.SinglePlayer;
			}
			saveGame.State = new GameStateData(Globals.State);
			// Both IdentifyActiveWeapons calls run before any GetSaveData on the owner or the
			// players, so whatever they record is in place when the save data is read.
			Globals.GameOwner.InventoryManager.IdentifyActiveWeapons();
			Globals.PlayerManager.IdentifyActiveWeapons();
			saveGame.GameOwnerData = Globals.GameOwner.GetSaveData();
			saveGame.Players = new List<PlayerSaveData>();
			foreach (Player player in Globals.PlayerManager.Players)
			{
				saveGame.Players.Add(player.GetSaveData());
			}
			saveGame.SatelliteData = Globals.Satellite.GetSaveData();
			saveGame.Ship = Globals.Ship.GetSaveData();
			saveGame.BigGun = Globals.BigGunShader.GetSaveData();
			saveGame.Shockwave = Globals.ShockwaveShader.GetSaveData();
			saveGame.Asteroids = GetSpriteSaveData(Globals.AsteroidManager.Sprites);
			saveGame.Projectiles = GetSpriteSaveData(Globals.ProjectileManager.ProjectileSprites);
			saveGame.EnemyProjectiles = GetSpriteSaveData(Globals.ProjectileManager.EnemyProjectileSprites);
			saveGame.Missiles = GetSpriteSaveData(Globals.ProjectileManager.MissileSprites);
			saveGame.NuclearMissiles = GetSpriteSaveData(Globals.ProjectileManager.NuclearMissileSprites);
			saveGame.Powerups = GetSpriteSaveData(Globals.PowerupManager.PowerupSprites);
			saveGame.TractorBeams = GetSpriteSaveData(Globals.TractorBeamManager.TractorBeamSprites);
			// Explosions and scheduled explosions are filtered by Free inline, the same way as
			// GetSpriteSaveData, since no overload takes their lists.
			saveGame.Explosions = new List<ExplosionSaveData>();
			foreach (ExplosionSprite sprite in Globals.ExplosionManager.Sprites)
			{
				if (!sprite.Free)
				{
					saveGame.Explosions.Add(sprite.GetSaveData());
				}
			}
			saveGame.ScheduledExplosions = new List<ScheduledExplosionData>();
			foreach (ScheduledExplosionData explosion in Globals.ExplosionManager.ScheduledExplosions)
			{
				if (!explosion.Free)
				{
					saveGame.ScheduledExplosions.Add(explosion);
				}
			}
			saveGame.ScoreSprites = GetSpriteSaveData(Globals.ScoreSpriteManager.ScoreSprites);
			// The buffer holds four bytes for each point of PlanetDataSize; for a 256 by 256 size
			// that is 262,144 bytes, which GetData fills from the cratered texture.
			savePlanetData = new byte[Constants.PlanetDataSize.X * Constants.PlanetDataSize.Y * 4];
			Globals.Planet.crateredPlanetTexture.GetData<byte>(savePlanetData);
		}
		/// <summary>
		/// Kicks off a storage device selection.
		/// </summary>
		private void BeginDeviceSelect()
		{
			// Selection restarts only from an idle, cancelled or finished state. While the state
			// is Select or Selecting a call does nothing, so a pending selector is not requested
			// twice. Clearing the device makes CheckDevice fail until the new selection completes.
			if (deviceSelectState == DeviceSelectState.None ||
				deviceSelectState == DeviceSelectState.NoneSelected || 
				deviceSelectState == DeviceSelectState.Selected)
			{
				storageDevice = null;
				deviceSelectState = DeviceSelectState.Select;
			}
		}	
		/// <summary>
		/// Kicks off loading all data.
		/// </summary>
		public void BeginLoadData()
		{
			// A request is ignored while the state is Load or Loading, and also after a load ended
			// in Error.
			if (loadingState == LoadingState.None || loadingState == LoadingState.Loaded)
			{
				loadingState = LoadingState.Load;
			}
		}
		/// <summary>
		/// Kicks off saving all data.
		/// </summary>
		public void BeginSaveData(bool saveHighScoreData,
								  bool savePreferenceData,
								  bool saveGameData,
								  bool removeSingleGameData,
								  bool removeCooperativeGameData)
		{
			// Trial mode, a cancelled device selection and attract mode each drop the request
			// without changing any state.
			if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
			{
				return;
			}
			if (deviceSelectState == DeviceSelectState.NoneSelected)
			{
				return;
			}
			if (Globals.AttractMode)
			{
				return;
			}
			// A new save thread is made only when no save is queued or running; a call during Save
			// or Saving is ignored, as is one after an Error.
			if (SavingState == SavingState.None || SavingState == SavingState.Saved)
			{
				// storageDevice may still be null here; Update hands the thread the current device
				// just before starting it.
				saveDataThread = new SaveDataThread(storageDevice, GetPreferencesContainerName());
				if (Globals.MaxPlayers > 1)
				{
					saveDataThread.GameMode = GameMode.Cooperative;
				}
				else
				{
					saveDataThread.GameMode = GameMode.SinglePlayer;
				}
				saveDataThread.SaveHighScoreData = saveHighScoreData;
				saveDataThread.SavePreferenceData = savePreferenceData;
				saveDataThread.SaveGameData = saveGameData;
				saveDataThread.RemoveSingleGameData = removeSingleGameData;
				saveDataThread.RemoveCooperativeGameData = removeCooperativeGameData;
				// The snapshot is built during this call and kept in saveGame, so UpdateGameData
				// can adopt it once the save ends.
				if (saveGameData)
				{
					BuildSaveGameData();
					saveDataThread.Game = this.saveGame;
					saveDataThread.PlanetData = this.savePlanetData;
				}
				else
				{
					saveDataThread.Game = null;
					saveDataThread.PlanetData = null;
					// No game is written by this save, so none is to be taken up when it ends.
					this.saveGame = null;
				}
				if (saveHighScoreData)
				{
					saveDataThread.HighScoresEasy = (List<HighScore>)Tools.DeepClone(Globals.HighScoresEasy);
					saveDataThread.HighScoresNormal = (List<HighScore>)Tools.DeepClone(Globals.HighScoresNormal);
					saveDataThread.HighScoresHard = (List<HighScore>)Tools.DeepClone(Globals.HighScoresHard);
					saveDataThread.HighScoresLegendary = (List<HighScore>)Tools.DeepClone(Globals.HighScoresLegendary);
					saveDataThread.HighScoresCooperativeEasy = (List<HighScore>)Tools.DeepClone(Globals.HighScoresCooperativeEasy);
					saveDataThread.HighScoresCooperativeNormal = (List<HighScore>)Tools.DeepClone(Globals.HighScoresCooperativeNormal);
					saveDataThread.HighScoresCooperativeHard = (List<HighScore>)Tools.DeepClone(Globals.HighScoresCooperativeHard);
					saveDataThread.HighScoresCooperativeLegendary = (List<HighScore>)Tools.DeepClone(Globals.HighScoresCooperativeLegendary);
				}
				if (savePreferenceData)
				{
					// The owner's current controller set is written into Preferences before it
					// goes to DeepClone, so the saved preferences carry the controls in use.
					Globals.GameOwner.Preferences.Controls = Globals.GameOwner.Controls.ControllerSet;
					saveDataThread.Preferences = (UserPreferences)Tools.DeepClone(Globals.GameOwner.Preferences);
				}
				// Setting Save only queues the work; Update starts the thread on a later frame,
				// once a device is confirmed.
				SavingState = SavingState.Save;
			}
		}
		/// <summary>
		/// Records the owner's gamertag for the container name, then opens the system storage
		/// selector unless the Guide is already showing. If the Guide is visible or one of the
		/// listed exceptions is caught, the state stays at or returns to Select, so the next Update
		/// tries again.
		/// </summary>
		private void ShowDeviceSelector()
		{
			if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[Globals.GameOwner.Index] == null)
				playerName = "";
			else
				playerName = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[Globals.GameOwner.Index].Gamertag;
			try
			{
				if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
				{
					// The state moves to Selecting before the call, so Update opens no further
					// selectors while the callback is pending.
					deviceSelectState = DeviceSelectState.Selecting;
					Microsoft.Xna.Framework.GamerServices.Guide.BeginShowStorageDeviceSelector(new AsyncCallback(DeviceSelectComplete), null);
				}
			}
			catch (Microsoft.Xna.Framework.GamerServices.GamerServicesNotAvailableException e)
			{
				e.ToString();
				deviceSelectState = DeviceSelectState.Select;
			}
			catch (Microsoft.Xna.Framework.GamerServices.GuideAlreadyVisibleException e)
			{
				e.ToString();
				deviceSelectState = DeviceSelectState.Select;
			}
		}
		/// <summary>
		/// Intended to be used as an AsyncCallback so that if the user has canceled
		/// device selection, we do not attempt to access a Storage Device and can
		/// properly disable possible actions that would access the Storage Device.
		/// </summary>
		/// <param name="result">
		/// Only used to get the StorageDevice.
		/// </param>
		private void DeviceSelectComplete(IAsyncResult result)
		{
			// A cancelled or disconnected selection resets loading and saving to None, dropping
			// any queued request. Update then treats NoneSelected as loaded with no saved games.
			storageDevice = Microsoft.Xna.Framework.GamerServices.Guide.EndShowStorageDeviceSelector(result);
			if (storageDevice == null || !storageDevice.IsConnected)
			{
				deviceSelectState = DeviceSelectState.NoneSelected;
				loadingState = LoadingState.None;
				SavingState = SavingState.None;
			}
			else
			{
				deviceSelectState = DeviceSelectState.Selected;
			}
		}
		/// <summary>
		/// Replaces null preferences and each null high score list with an empty instance, so code
		/// after a load, including a failed one, can use them without null checks.
		/// </summary>
		private void CheckHighScores()
		{
			if (Globals.GameOwner.Preferences == null)
			{
				Globals.GameOwner.Preferences = new UserPreferences();
			}
			if (Globals.HighScoresEasy == null)
			{
				Globals.HighScoresEasy = new List<HighScore>();
			}
			if (Globals.HighScoresNormal == null)
			{
				Globals.HighScoresNormal = new List<HighScore>();
			}
			if (Globals.HighScoresHard == null)
			{
				Globals.HighScoresHard = new List<HighScore>();
			}
			if (Globals.HighScoresLegendary == null)
			{
				Globals.HighScoresLegendary = new List<HighScore>();
			}
			if (Globals.HighScoresCooperativeEasy == null)
			{
				Globals.HighScoresCooperativeEasy = new List<HighScore>();
			}
			if (Globals.HighScoresCooperativeNormal == null)
			{
				Globals.HighScoresCooperativeNormal = new List<HighScore>();
			}
			if (Globals.HighScoresCooperativeHard == null)
			{
				Globals.HighScoresCooperativeHard = new List<HighScore>();
			}
			if (Globals.HighScoresCooperativeLegendary == null)
			{
				Globals.HighScoresCooperativeLegendary = new List<HighScore>();
			}
		}
		/// <summary>
		/// Runs only when SavedGameCooperativeExists is set. It replaces the player manager's
		/// previous players with those stored in the cooperative game; otherwise the players are
		/// left unchanged.
		/// </summary>
		public void RestorePreviousPlayerData()
		{
			if (Globals.SavedGameCooperativeExists)
			{
				Globals.PlayerManager.ClearPreviousPlayers();
				for (int i = 0; i < gameCooperative.Players.Count; i++)
				{
					Globals.PlayerManager.AddSavedPlayer(gameCooperative.Players[i]);
				}
			}
		}
		/// <summary>
		/// Adopts the latest save snapshot, with its planet bytes, as the held game for its mode. A
		/// save that wrote no game leaves saveGame null and changes nothing.
		/// </summary>
		private void UpdateGameData()
		{
			if (this.saveGame != null)
			{
				if (this.saveGame.GameMode == GameMode.SinglePlayer)
				{
					gameSingle = this.saveGame;
					planetDataSingle = this.savePlanetData;
				}
				if (this.saveGame.GameMode == GameMode.Cooperative)
				{
					gameCooperative = this.saveGame;
					this.planetDataCooperative = this.savePlanetData;
					RestorePreviousPlayerData();
				}
			}
		}
		/// <summary>
		/// Called each frame. It hands the current device to the high score component, watches for
		/// disconnects, then runs device selection, the load machine and the save machine in that
		/// order.
		/// </summary>
		public void Update()
		{
			if (HighscoreComponent.Global != null)
				HighscoreComponent.Global.SetStorage(storageDevice);
			// Disconnects are watched only while loading and saving are both finished. Because
			// previousConnected is false on the next frame, the message appears only on the first
			// disconnected frame.
			if (storageDevice != null &&
				loadingState == LoadingState.Loaded &&
				SavingState == SavingState.Saved)
			{
				if (previousConnected && !storageDevice.IsConnected)
				{
					wasConnected = true;
					Globals.UserInterfaceManager.ShowTimedLabel("Storage device was disconnected - if you have a single storage device saving will");
					Globals.UserInterfaceManager.ShowTimedLabel("occur there. Otherwise all saving will be disabled.");
				}
				else
				{
					wasConnected = false;
				}
				previousConnected = storageDevice.IsConnected;
			}
			else
			{
				wasConnected = false;
				previousConnected = false;
			}
			// With no device chosen, loading is marked done so nothing waits on it, and both
			// saved-game flags stay false. The message shows only once, before loading has been
			// marked Loaded.
			if (deviceSelectState == DeviceSelectState.NoneSelected)
			{
				if (loadingState != LoadingState.Loaded)
				{
					Globals.UserInterfaceManager.ShowTimedLabel("No storage device selected: no loading or saving will take place...");
				}
				loadingState = LoadingState.Loaded;
				Globals.SavedGameSingleExists = false;
				Globals.SavedGameCooperativeExists = false;
			}
			else
			{
				switch (deviceSelectState)
				{
					case DeviceSelectState.Select:
						ShowDeviceSelector();
						break;
					case DeviceSelectState.Selecting:
						break;
					case DeviceSelectState.Selected:
						break;
				}
				// Loading and saving wait until DeviceSelectComplete sets Selected or
				// NoneSelected.
				if (deviceSelectState == DeviceSelectState.Select ||
					deviceSelectState == DeviceSelectState.Selecting)
				{
					return;
				}
				switch (loadingState)
				{
					case LoadingState.Load:
						// Without a device the request stays at Load and selection starts. For
						// example, a load requested at startup moves selection from None to
						// Select; the next frame opens the selector and returns; once the callback
						// sets Selected, the following frame sees Load with a connected device and
						// starts the thread.
						if (!CheckDevice())
						{
							BeginDeviceSelect();
						}
						else
						{
							Globals.Game.highScoreComponent.ReloadData();
							// Both saved-game flags stay false until the load finishes and reports
							// what it found.
							Globals.SavedGameSingleExists = false;
							Globals.SavedGameCooperativeExists = false;
							loadingState = LoadingState.Loading;
							loadDataThread = new LoadDataThread(storageDevice, GetPreferencesContainerName());
							loadDataThread.Start();
						}
						break;
					case LoadingState.Loading:
						System.Threading.Thread.Sleep(1);
						if (loadDataThread.ThreadComplete == ThreadStateComplete.Complete)
						{
							loadingState = LoadingState.Loaded;
							gameSingle = loadDataThread.GameSingle;
							gameCooperative = loadDataThread.GameCooperative;
							planetDataSingle = loadDataThread.PlanetDataSingle;
							planetDataCooperative = loadDataThread.PlanetDataCooperative;
							// These flags are set before RestorePreviousPlayerData below, which
							// reads the cooperative flag, so these steps must stay in this order.
							Globals.SavedGameSingleExists = (gameSingle != null);
							Globals.SavedGameCooperativeExists = (gameCooperative != null);
							Globals.GameOwner.Preferences = loadDataThread.Preferences;
							Globals.HighScoresEasy = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresEasy);
							Globals.HighScoresNormal = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresNormal);
							Globals.HighScoresHard = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresHard);
							Globals.HighScoresLegendary = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresLegendary);
							Globals.HighScoresCooperativeEasy = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresCooperativeEasy);
							Globals.HighScoresCooperativeNormal = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresCooperativeNormal);
							Globals.HighScoresCooperativeHard = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresCooperativeHard);
							Globals.HighScoresCooperativeLegendary = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresCooperativeLegendary);
							Tools.UpdateControlsFromControllerSet(Globals.GameOwner, Globals.GameOwner.Preferences.Controls);
							RestorePreviousPlayerData();
							CheckHighScores();
							loadDataThread = null;
						}
						else if (loadDataThread.ThreadComplete == ThreadStateComplete.Error)
						{
							// On error the preferences and scores the thread holds are still
							// taken, and CheckHighScores fills any that are null. The device is
							// dropped so a later save goes back through selection, and the
							// saved-game flags keep the false values set when the load began.
							loadingState = LoadingState.Error;
							Globals.GameOwner.Preferences = loadDataThread.Preferences;
							Globals.HighScoresEasy = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresEasy);
							Globals.HighScoresNormal = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresNormal);
							Globals.HighScoresHard = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresHard);
							Globals.HighScoresLegendary = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresLegendary);
							Globals.HighScoresCooperativeEasy = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresCooperativeEasy);
							Globals.HighScoresCooperativeNormal = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresCooperativeNormal);
							Globals.HighScoresCooperativeHard = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresCooperativeHard);
							Globals.HighScoresCooperativeLegendary = (List<HighScore>)Tools.DeepClone(loadDataThread.HighScoresCooperativeLegendary);
							CheckHighScores();
							loadDataThread = null;
							storageDevice = null;
						}
						break;
					case LoadingState.Loaded:
						break;
				}
				switch (SavingState)
				{
					case SavingState.Save:
						if (!CheckDevice())
						{
							BeginDeviceSelect();
						}
						else
						{
							// The thread gets the device now because it was built in
							// BeginSaveData, possibly before any device was chosen.
							SavingState = SavingState.Saving;
							saveDataThread.StorageDevice = storageDevice;
							saveDataThread.Start();
						}
						break;
					case SavingState.Saving:
						System.Threading.Thread.Sleep(1);
						if (saveDataThread.ThreadComplete == ThreadStateComplete.Complete)
						{
							SavingState = SavingState.Saved;
							// Removal flags are checked single first, so if both are set only the
							// single game is cleared from memory. A removal adopts no snapshot.
							if (saveDataThread.RemoveSingleGameData)
							{
								gameSingle = null;
								planetDataSingle = null;
								Globals.SavedGameSingleExists = false;
							}
							else if (saveDataThread.RemoveCooperativeGameData)
							{
								gameCooperative = null;
								planetDataCooperative = null;
								Globals.SavedGameCooperativeExists = false;
							}
							else
							{
								// The written snapshot becomes the held game for its mode, and the
								// flags follow what is now held.
								UpdateGameData();
								Globals.SavedGameSingleExists = (gameSingle != null);
								Globals.SavedGameCooperativeExists = (gameCooperative != null);
							}
						}
						else if (saveDataThread.ThreadComplete == ThreadStateComplete.Error)
						{
							// Even after an error the snapshot is adopted as the held game, and
							// the device is dropped so the next save goes through selection again.
							SavingState = SavingState.Error;
							UpdateGameData();
							Globals.SavedGameSingleExists = (gameSingle != null);
							Globals.SavedGameCooperativeExists = (gameCooperative != null);
							storageDevice = null;
						}
						break;
					case SavingState.Saved:
						break;
				}
			}
		}
	}
}
