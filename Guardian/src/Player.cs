/*
 * Holds one local player's per-game state and turns that player's input, or the built-in AI, into
 * weapon fire, tractor beams and movement of a targeting cursor. The constructor builds the cursor
 * sprite and inventory, and Initialize must run next because it creates the name and quantity
 * display values that Update, SetSaveData and GetSaveData use. Each frame the owner calls
 * HandleInput and Update; these write shared game state through Globals, such as satellite cursor
 * positions, shot counts, sounds and projectiles. SetSaveData and GetSaveData move the same set of
 * fields in and out of PlayerSaveData, and CopyFrom carries them between Player objects.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using AlvaVio.Sprites;
#endregion

namespace Guardian
{
    /// <summary>
    /// Handles a player's data.
    /// </summary>
    public class Player
    {
        #region Properties
        /// <summary>
        /// Button sets for each action; HandleInput reads them and KeyPressed/KeyDown test them.
        /// </summary>
        public IControlSet Controls { get; set; }

        /// <summary>
        /// Created in the constructor and bound to this player with Initialize(this), so it exists
        /// before any save data is applied.
        /// </summary>
        public InventoryManager InventoryManager;


        /// <summary>
        /// Controller slot used for input, vibration and gamer lookups; it is only consulted once
        /// IndexSet is true.
        /// </summary>
        public PlayerIndex Index { get; set; }

        /// <summary>
        /// Guard for almost every per-frame method: while false, Update, HandleInput, Vibrate,
        /// UpdatePresence and the key tests return early or report false.
        /// </summary>
        public Boolean IndexSet { get; set; }
        public Boolean JoinedGame { get; set; }
        public Boolean ReadyForGame { get; set; }
        public Boolean WasInPreviousCooperativeGame { get; set; }

        /// <summary>
        /// When true, HandleInput drives the cursor and weapons from HandleAIInput and
        /// AIMoveTargetCursor instead of the controller, and UpdatePlayerName shows a fixed name.
        /// </summary>
        public bool AIControlled
        {
            get
            {
                return aiControlled;
            }

            set
            {
                aiControlled = value;
            }
        }

        /// <summary>
        /// Current HUD opacity; UpdateHudTransparency clamps it to the range 0.5 to 1.
        /// </summary>
        public float PlayerHudAlpha { get; set; }
        public float PlayerHudTargetAlpha { get; set; }

        /// <summary>
        /// Display value refreshed by UpdatePlayerName from the gamertag or a fallback name; null
        /// until Initialize runs.
        /// </summary>
        public StringValue PlayerNameValue
        {
            get
            {
                return playerNameValue;
            }
        }

        /// <summary>
        /// Text for the active primary weapon's ammunition, set in Update.
        /// </summary>
        public StringValue PrimaryQuantityValue
        {
            get
            {
                return primaryQuantityValue;
            }
        }

        /// <summary>
        /// Count for the active secondary weapon, shown through the "x{0}" format set in
        /// Initialize.
        /// </summary>
        public IntValue SecondaryQuantityValue
        {
            get
            {
                return secondaryQuantityValue;
            }
        }

        public float InputDelay { get; set; }

        public float OriginalHudPosition { get; set; }

        public UserPreferences Preferences { get; set; }

        public TargetSprite Target { get; set; }

        /// <summary>
        /// Starts as a fresh value from Globals.State.GetNextID and is replaced when save data or
        /// another player is copied in.
        /// </summary>
        public Int64 ID { get; set; }

        /// <summary>
        /// True when a gamer is signed in on this player's controller slot.
        /// </summary>
        public bool IsSignedIn
        {
            get
            {
                SignedInGamer sg = SignedInGamer.SignedInGamers[Index];

                if (sg == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Current charge; firing subtracts WeaponChargeRequirement and Update refills it by
        /// WeaponChargeRate per unit of elapsed time, up to WeaponChargeMax.
        /// </summary>
        public float WeaponCharge;
        public float WeaponChargeRate;
        public float WeaponChargeMax;
        public float WeaponChargeRequirement;
        public float WeaponFireInterval;
        public float WeaponProjectileSpeed;
        public float WeaponDamage;

        #endregion

        #region Public member functions

        /// <summary>
        /// Restores state from a save; inventory data is loaded before RestoreActiveWeapons so the
        /// active IDs set above can be matched against it. Requires Initialize to have run, since
        /// it writes to the name value.
        /// </summary>
        public void SetSaveData(PlayerSaveData saveData)
        {
            ID = saveData.ID;
            InventoryManager.ActivePrimaryID = saveData.ActivePrimaryID;
            InventoryManager.ActiveSecondaryID = saveData.ActiveSecondaryID;

            playerNameValue.Value = saveData.GamerTag;

            WeaponCharge = saveData.WeaponCharge;
            WeaponChargeRate = saveData.WeaponChargeRate;
            WeaponChargeMax = saveData.WeaponChargeMax;
            WeaponChargeRequirement = saveData.WeaponChargeRequirement;
            WeaponFireInterval = saveData.WeaponFireInterval;
            WeaponProjectileSpeed = saveData.WeaponProjectileSpeed;
            WeaponDamage = saveData.WeaponDamage;

            // The saved cursor position is stored as Vector2SaveData and turned back into a
            // Vector2 here.
            Target.Position = saveData.TargetData.TargetPosition.AsVector2();

            InventoryManager.SetSaveData(saveData.Inventory);
            InventoryManager.RestoreActiveWeapons(this);
        }

        /// <summary>
        /// Mirror of SetSaveData: writes the same fields into a new PlayerSaveData, wrapping the
        /// cursor position in TargetSaveData.
        /// </summary>
        public PlayerSaveData GetSaveData()
        {
            PlayerSaveData psd = new PlayerSaveData();

            psd.ID = ID;
            psd.ActivePrimaryID = InventoryManager.ActivePrimaryID;
            psd.ActiveSecondaryID = InventoryManager.ActiveSecondaryID;

            psd.GamerTag = playerNameValue.Value;

            psd.WeaponCharge = WeaponCharge;
            psd.WeaponChargeRate = WeaponChargeRate;
            psd.WeaponChargeMax = WeaponChargeMax;
            psd.WeaponChargeRequirement = WeaponChargeRequirement;
            psd.WeaponFireInterval = WeaponFireInterval;
            psd.WeaponProjectileSpeed = WeaponProjectileSpeed;
            psd.WeaponDamage = WeaponDamage;

            psd.TargetData = new TargetSaveData();
            psd.TargetData.TargetPosition = Vector2SaveData.FromVector2(Target.Position);

            psd.Inventory = InventoryManager.GetSaveData();

            return psd;
        }

        /// <summary>
        /// Builds the objects this player owns, but leaves the display values null; Initialize has
        /// to follow before Update or the save methods are used.
        /// </summary>
        public Player()
        {
            ID = Globals.State.GetNextID();
            Controls = new StandardControls();
            Preferences = new UserPreferences();
            // The preferences share the control set's controller mapping.
            Preferences.Controls = Controls.ControllerSet;
            Target = new TargetSprite();
            Target.Initialize();

            InventoryManager = new InventoryManager(Globals.Game);
            InventoryManager.Initialize(this);
        }

        /// <summary>
        /// Takes weapon stats, cursor position and inventory from another player while keeping this
        /// player's own index, controls and name, then marks it as having been in a previous
        /// cooperative game.
        /// </summary>
        public void CopyFrom(Player player)
        {
            ID = player.ID;
            WeaponCharge = player.WeaponCharge;
            WeaponChargeRate = player.WeaponChargeRate;
            WeaponChargeMax = player.WeaponChargeMax;
            WeaponChargeRequirement = player.WeaponChargeRequirement;
            WeaponFireInterval = player.WeaponFireInterval;
            WeaponProjectileSpeed = player.WeaponProjectileSpeed;
            WeaponDamage = player.WeaponDamage;

            Target.Position = player.Target.Position;

            InventoryManager.CopyFrom(player);

            WasInPreviousCooperativeGame = true;
        }

        /// <summary>
        /// Clears the join and ready flags, creates the HUD display values and then calls Reset, so
        /// weapon charge and cursor start from their defaults.
        /// </summary>
        public void Initialize()
        {
            IndexSet = false;
            JoinedGame = false;
            ReadyForGame = false;
            WasInPreviousCooperativeGame = false;

            PlayerHudAlpha = 1f;
            PlayerHudTargetAlpha = 1f;
            primaryQuantityValue = new StringValue();
            secondaryQuantityValue = new IntValue();
            secondaryQuantityValue.FormatValue = "x{0}";
            playerNameValue = new StringValue();

            InputDelay = -1f;

            Reset();
        }

        public void LoadContent(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Puts the cursor, inventory and weapon charge back to their starting state; charge starts
        /// full, so with the max of 1.0 WeaponCharge is 1.0. Vibration is stopped logically by
        /// zeroing the timer.
        /// </summary>
        public void Reset()
        {
            Target.Reset();
            InventoryManager.Reset(this);

            vibrationTimer = 0f;

            WeaponChargeRate = 0.2f;
            WeaponChargeMax = 1.0f;
            WeaponCharge = WeaponChargeMax;

            InputDelay = 0f;
        }

        /// <summary>
        /// Only the lobby flags are cleared; weapon and inventory state stay as they are.
        /// </summary>
        public void ResetMultiplayer()
        {
            JoinedGame = false;
            ReadyForGame = false;
        }

        public void GameOver()
        {
            Target.Reset();
        }

        /// <summary>
        /// Turning on sets both motors to half strength and starts a 0.75 timer that Update counts
        /// down before calling Vibrate(false). With vibration disabled or in attract mode the
        /// motors are always set to zero and the timer is left alone.
        /// </summary>
        public void Vibrate(bool On)
        {
            if (IndexSet == false)
            {
                return;
            }

            if (Preferences.VibrateEnabled == false || Globals.AttractMode == true)
            {
                GamePad.SetVibration(Index, 0f, 0f);
            }
            else
            {
                if (On)
                {
                    GamePad.SetVibration(Index, 0.5f, 0.5f);
                    vibrationTimer = 0.75f;
                }
                else
                {
                    GamePad.SetVibration(Index, 0f, 0f);

                    vibrationTimer = 0f;
                }
            }
        }

        public void Vibrate()
        {
            Vibrate(true);
        }

        /// <summary>
        /// Maps the current game state to a presence mode for the signed-in gamer on this slot;
        /// nothing happens without an index or a signed-in gamer.
        /// </summary>
        public void UpdatePresence()
        {
            if (IndexSet == false)
            {
                return;
            }

            SignedInGamer sg = SignedInGamer.SignedInGamers[Index];

            if (sg == null)
            {
                return;
            }

            switch (Globals.State.State)
            {
                case GameState.MainMenu:

                    sg.Presence.PresenceMode = GamerPresenceMode.AtMenu;
                    break;


                case GameState.OptionsMenu:

                    sg.Presence.PresenceMode = GamerPresenceMode.ConfiguringSettings;
                    break;


                // In the high score states the mode only changes once the game is over; otherwise
                // the previous mode stays.
                case GameState.HighScoreEntry:
                case GameState.HighScoreDisplay:

                    if (Globals.State.GameOver == true)
                    {
                        sg.Presence.PresenceMode = GamerPresenceMode.GameOver;
                    }

                    break;

                case GameState.PauseOptionsMenu:
                case GameState.Paused:


                    sg.Presence.PresenceMode = GamerPresenceMode.Paused;
                    break;

                case GameState.Playing:

                    // While playing, the presence also carries the current score as its value.
                    sg.Presence.PresenceMode = GamerPresenceMode.Score;
                    sg.Presence.PresenceValue = Globals.State.Score;
                    break;

                default:

                    // Any other state is reported as single player or local co-op, by the number
                    // of players the player manager holds.
                    if (Globals.PlayerManager.Players.Count == 1)
                    {
                        sg.Presence.PresenceMode = GamerPresenceMode.SinglePlayer;
                    }
                    else
                    {
                        sg.Presence.PresenceMode = GamerPresenceMode.LocalCoOp;
                    }

                    break;
            }

            // Checked after the switch so a tutorial state always overrides whatever mode the
            // switch chose.
            if (Tools.IsTutorialState() == true)
            {
                sg.Presence.PresenceMode = GamerPresenceMode.TutorialMode;
            }
        }

        /// <summary>
        /// Called from Update only while playing or in the tutorial and not paused.
        /// </summary>
        public void UpdateHudTransparency()
        {
            PlayerHudTargetAlpha = 1f;
            PlayerHudAlpha = 1f;

            if (PlayerHudAlpha < PlayerHudTargetAlpha)
            {
                PlayerHudAlpha += 1f * Globals.ElapsedTime;
            }
            else if (PlayerHudAlpha > PlayerHudTargetAlpha)
            {
                PlayerHudAlpha -= 1f * Globals.ElapsedTime;
            }

            // clamp it
            PlayerHudAlpha = MathHelper.Clamp(PlayerHudAlpha, 0.5f, 1f);
        }

        /// <summary>
        /// True when there is no controller slot to watch or when the input manager no longer
        /// reports that slot as disconnected.
        /// </summary>
        public Boolean IsReconnected()
        {

            return (!IndexSet || !Globals.InputManager.IsDisconnected(Index)); 
        }

        /// <summary>
        /// True only when a slot is set and the input manager reports it as disconnected.
        /// </summary>
        public Boolean IsDisconnected()
        {
            return (IndexSet && Globals.InputManager.IsDisconnected(Index));
        }

        #endregion

        #region Private member functions

        /// <summary>
        /// Picks the name to display: a fixed name for AI players, a gamertag for signed-in
        /// players, and otherwise "Player N" from the controller slot.
        /// </summary>
        private void UpdatePlayerName()
        {
            if (SignedInGamer.SignedInGamers[Index] == null || AIControlled)
            {
                string s;

                if (AIControlled)
                {
                    s = "Ace R.";
                }
                else
                {
                    switch (Index)
                    {
                        case PlayerIndex.One:

                            s = "Player 1";
                            break;


                        case PlayerIndex.Two:

                            s = "Player 2";
                            break;


                        case PlayerIndex.Three:

                            s = "Player 3";
                            break;


                        case PlayerIndex.Four:

                            s = "Player 4";
                            break;


                        default:

                            s = "Player 1";
                            break;
                    }
                }

                // The value is only assigned when it actually differs from the chosen name.
                if (playerNameValue.Value == null || playerNameValue.Value.Equals(s) == false)
                {
                    playerNameValue.Value = s;
                }
            }
            else
            {
                // Signed-in players show their gamertag, copied in only when it has changed.
                if (playerNameValue.Value != (SignedInGamer.SignedInGamers[Index]).Gamertag)
                    playerNameValue.Value = (SignedInGamer.SignedInGamers[Index]).Gamertag;
            }
        }

        public void UpdateAI(GameTime gameTime)
        {
        }

        /// <summary>
        /// Per-frame update: refreshes name and presence, publishes the cursor position to the
        /// satellite, runs timers, refills weapon charge and refreshes HUD quantities. Does nothing
        /// until an index is set.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (IndexSet == false)
            {
                return;
            }

            UpdatePlayerName();
            UpdatePresence();

            // The player's position in the player manager's list picks which satellite cursor slot
            // gets this position; 0 to 3 map to green, blue, yellow and red, and a player not
            // found (index -1) writes none.
            int index = Globals.PlayerManager.Players.IndexOf(this);

            switch (index)
            {
                case 0:
                    Globals.Satellite.TargetPositionGreen = Target.Position;
                    break;


                case 1:
                    Globals.Satellite.TargetPositionBlue = Target.Position;
                    break;


                case 2:
                    Globals.Satellite.TargetPositionYellow = Target.Position;
                    break;


                case 3:
                    Globals.Satellite.TargetPositionRed = Target.Position;
                    break;
            }

            // Counts time since the last fire attempt; SpawnProjectile compares this against the
            // weapon's fire interval.
            lastProjectileTime += Globals.ElapsedTime;

            // Stops the rumble started by Vibrate(true) once its 0.75 timer runs out.
            if (vibrationTimer > 0f)
            {
                vibrationTimer -= Globals.ElapsedTime;
                if (vibrationTimer <= 0f)
                {
                    Vibrate(false);
                }
            }

            if (Tools.IsPlayingState() || Tools.IsTutorialState())
            {
                if (Tools.IsPausedState() == false)
                {
                    // For example with rate 0.2 and max 1.0, a charge of 0.5 becomes 0.7 after 1.0
                    // unit of elapsed time, and never goes past 1.0.
                    WeaponCharge = Math.Min(WeaponCharge + (WeaponChargeRate * Globals.ElapsedTime), WeaponChargeMax);
                    UpdateHudTransparency();
                }
            }

            InventoryManager.Update(gameTime);

            if (InventoryManager.ActivePrimary != null)
            {
                // The laser cannon shows "---" instead of a count; other primaries use "#,##0", so
                // 1234 shows as "1,234".
                if (InventoryManager.ActivePrimary.PowerupType == PowerupType.LaserCanon)
                    primaryQuantityValue.Value = "---";
                else
                    primaryQuantityValue.Value = InventoryManager.ActivePrimary.Quantity.ToString("#,##0");
            }

            if (InventoryManager.ActiveSecondary != null)
            {
                secondaryQuantityValue.Value = InventoryManager.GetSecondaryQuantity();
            }

            // The cursor keeps moving in every state except Paused itself, including the pause
            // options menu.
            if (Globals.State.State != GameState.Paused)
            {
                Target.Update(gameTime);
            }
        }

        /// <summary>
        /// True if any listed button was newly pressed on this player's slot; false with no index
        /// or an empty array.
        /// </summary>
        public Boolean KeyPressed(Buttons[] buttons)
        {
            if (IndexSet == false)
            {
                return false;
            }

            for (int i = 0; i < buttons.Length; ++i)
            {
                if (Globals.InputManager.KeyPressed(Index, buttons[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Like KeyPressed but tests for buttons held down, so a held button reports true every
        /// frame.
        /// </summary>
        public Boolean KeyDown(Buttons[] buttons)
        {
            if (IndexSet == false)
            {
                return false;
            }

            for (int i = 0; i < buttons.Length; ++i)
            {
                if (Globals.InputManager.KeyDown(Index, buttons[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The three helpers fire from the satellite toward the cursor at the satellite's forward
        /// speed, differing only in weapon type.
        /// </summary>
        private void SpawnProjectile()
        {
            SpawnProjectile(Globals.Satellite.Position, Target.Position, Globals.Satellite.ForwardSpeed, PowerupType.LaserCanon);
        }

        private void SpawnPlasma()
        {
            SpawnProjectile(Globals.Satellite.Position, Target.Position, Globals.Satellite.ForwardSpeed, PowerupType.PlasmaCanon);
        }

        private void SpawnRailGun()
        {
            SpawnProjectile(Globals.Satellite.Position, Target.Position, Globals.Satellite.ForwardSpeed, PowerupType.RailGun);
        }

        /// <summary>
        /// Checks run in a fixed order: fire interval, then charge, then inventory. The interval
        /// timer resets as soon as the interval has passed, so an attempt that then fails for lack
        /// of charge still has to wait a full interval before the next one.
        /// </summary>
        public void SpawnProjectile(Vector2 position, Vector2 target, float speed, PowerupType powerupType)
        {
            if (lastProjectileTime < Tools.GetProjectileFireInterval(powerupType))
            {
                return;
            }

            lastProjectileTime = 0f;

            if (WeaponCharge < WeaponChargeRequirement)
            {
                return;
            }

            // When the weapon has no ammunition left, the denied sound plays and the player is
            // switched to the laser cannon; no charge is spent.
            if (InventoryManager.UseInventory(powerupType) == false)
            {
                Globals.SoundManager.PlayDeniedSound();
                InventoryManager.ActivateLaserCanon(this);
                return;
            }

            // Charge is only taken after inventory use succeeded.
            WeaponCharge -= WeaponChargeRequirement;

            // The shot is counted even if the projectile manager then declines to spawn it; the
            // firing sound plays only when it does spawn.
            Globals.State.ShotsFired++;
            if (Globals.ProjectileManager.SpawnProjectile(this, position, target, speed, powerupType) == true)
            {

                switch (powerupType)
                {
                    case PowerupType.LaserCanon:

                        Globals.SoundManager.PlaySound("Fire1");
                        break;


                    case PowerupType.RailGun:
                    case PowerupType.PlasmaCanon:

                        Globals.SoundManager.PlaySound("Fire2");
                        break;
                }
            }
        }

        /// <summary>
        /// Fires the active primary weapon. force skips only the tutorial gate; the satellite must
        /// still be alive (DeadTime below zero) and not launching, otherwise the denied sound
        /// plays.
        /// </summary>
        public void FirePrimaryWeapon(bool force)
        {
            // Outside the tutorial the gate is open; inside it, primary fire must be allowed and
            // the tutorial must not be in its transition delay.
            if (force || (!Tools.IsTutorialState() || (Tools.IsTutorialState() && Globals.TutorialState.AllowPrimaryFire == true && Globals.State.State != GameState.TutorialTransitionDelay)))
            {
                if (Globals.Satellite.DeadTime < 0f && Globals.Satellite.Launching == false)
                {
                    if (InventoryManager.ActivePrimary == null)
                    {
                        Globals.SoundManager.PlayDeniedSound();
                        return;
                    }
                    else
                    {
                        // Primary types other than these three fall through without firing or
                        // sound.
                        switch (InventoryManager.ActivePrimary.PowerupType)
                        {
                            case PowerupType.LaserCanon:

                                SpawnProjectile();
                                break;


                            case PowerupType.PlasmaCanon:

                                SpawnPlasma();
                                break;


                            case PowerupType.RailGun:

                                SpawnRailGun();
                                break;
                        }
                    }
                }
                else
                {
                    Globals.SoundManager.PlayDeniedSound();
                }
            }
        }

        /// <summary>
        /// Fires the active secondary weapon; unlike the primary, it is allowed while the satellite
        /// is launching, and only needs DeadTime below zero.
        /// </summary>
        public void FireSecondaryWeapon(bool force)
        {
            if (force || (!Tools.IsTutorialState() || (Tools.IsTutorialState() && Globals.TutorialState.AllowSecondaryFire == true)))
            {
                if (Globals.Satellite.DeadTime < 0f)
                {
                    if (InventoryManager.ActiveSecondary == null)
                    {
                        Globals.SoundManager.PlayDeniedSound();
                        return;
                    }
                    else
                    {
                        switch (InventoryManager.ActiveSecondary.PowerupType)
                        {
                            case PowerupType.Missile:

                                // The missile is spawned with a null target, while the nuclear
                                // missile is aimed at the cursor position.
                                if (Globals.ProjectileManager.SpawnMissile(this, null) == true)
                                    Globals.SoundManager.PlayRocketStartSound();

                                break;

                            case PowerupType.NuclearMissile:

                                if (Globals.ProjectileManager.SpawnNuclearMissile(this, Target.Position) == true)
                                    Globals.SoundManager.PlayRocketStartSound();

                                break;


                            case PowerupType.ShockWave:

                                // The shock wave starts the big gun shader at the screen centre
                                // rather than at the cursor.
                                if (Globals.BigGunShader.Start(this, Constants.ScreenCenter) == true)
                                    Globals.SoundManager.PlayBigGunSound();

                                break;


                            // Any other secondary type is refused with the denied sound.
                            default:

                                Globals.SoundManager.PlayDeniedSound();
                                break;
                        }
                    }
                }
                else
                {
                    Globals.SoundManager.PlayDeniedSound();
                }
            }
        }

        /// <summary>
        /// Attaches a tractor beam to the closest target within 200 units of the cursor, found by
        /// FindClosestAnyTargetNoShip. Refused when the tractor beam manager already reports 4 or
        /// more beams, or when nothing is in range; returns whether a beam was spawned.
        /// </summary>
        public bool SpawnTractorBeam()
        {
            if (Globals.TractorBeamManager.TractorBeamCount() >= 4)
            {
                Globals.SoundManager.PlayDeniedSound();
                return false;
            }

            Sprite sprite = Globals.Game.FindClosestAnyTargetNoShip(Target.Position, 200f);
            if (sprite != null)
            {
                Globals.TractorBeamManager.SpawnTractorBeam(this, sprite);

                Globals.SoundManager.PlayTractorBeamSound();

                return true;
            }
            else
            {
                Globals.SoundManager.PlayDeniedSound();
                return false;
            }
        }

        /// <summary>
        /// Leads the AI cursor ahead of a moving target. D points from the satellite to the target,
        /// Q is the projectile velocity along D at the primary weapon speed plus satellite speed,
        /// and t is the distance divided by the closing speed |b - Q|. Example: target 300 units to
        /// the right moving at (10, 0), speed 290: Q = (290, 0), |b - Q| = 280, t ≈ 1.07, so the
        /// aim point is about 10.7 units past the target.
        /// </summary>
        private void AICalculateTargetIntercept()
        {
            // Intercept -- http://www.gamedev.net/community/forums/topic.asp?topic_id=425089

            if (AITarget == null)
            {
                // A freed or dying target is dropped here so the cursor does not chase it.
                return;
            }
            else if (AITarget.Free == true || AITarget.DieTime >= 0f)
            {
                AITarget = null;
                return;
            }

            Vector2 b, P, Q, TVel, tV, Vi, D;
            float t;

            b = AITarget.Velocity; // target velocity
            P = AITarget.Position; // target position

            D = P - Globals.Satellite.Position;
            D.Normalize();

            Q = D * (InventoryManager.GetActivePrimarySpeed() + Globals.Satellite.ForwardSpeed);

            TVel = b - Q;
            tV = b;
            Vi = P - Globals.Satellite.Position;
            t = Vi.Length() / TVel.Length();

            Vector2 Intercept = P + (tV * t);

            AITargetCursorPosition = Intercept;
        }

        /// <summary>
        /// Moves the AI cursor toward its aim point and decides when to fire. It relies on
        /// HandleInput having just chosen or cleared AITarget and the cursor position.
        /// </summary>
        private void AIMoveTargetCursor()
        {
            // The shot timers are capped at 100 before adding so they stay bounded while the AI
            // idles.
            if (AILastShot > 100f)
            {
                AILastShot = 100f;
            }

            if (AILastSecondaryShot > 100f)
            {
                AILastSecondaryShot = 100f;
            }

            AILastShot += Globals.ElapsedTime;
            AILastSecondaryShot += Globals.ElapsedTime;

            // A zero aim point means no target this frame; only the timers advance.
            if (AITargetCursorPosition == Vector2.Zero)
            {
                return;
            }

            if (AITarget == null)
            {
                return;
            }

            AICalculateTargetIntercept();

            Vector2 targetVector = AITargetCursorPosition - Target.Position;
            Sprite secondSprite;

            // A powerup within 140 units is collected with the tractor beam instead of shot, but
            // only when the closest target to the cursor within that distance is itself a powerup.
            // On a successful beam the powerup is ignored from then on. The method returns here
            // either way, so the cursor does not move this frame.
            if (AITarget is PowerupSprite && targetVector.Length() < 140f)
            {
                secondSprite = Globals.Game.FindClosestAnyTarget(Target.Position, targetVector.Length());

                if (secondSprite is PowerupSprite)
                {
                    if (Globals.Satellite.DeadTime < 0f || Globals.Satellite.Launching)
                    {
                        if (FireTractorBeam())
                        {
                            Globals.Game.AddIgnoreSprite(AITarget);
                            AITarget = null;
                        }
                    }
                }

                return;
            }

            // Fires only when the cursor is within 5 units of the aim point, fewer than 3 shots
            // have been taken at this target, and at least 0.2 has passed since the last shot.
            if (targetVector.Length() < 5f && AIShotCount < 3 && AILastShot >= 0.2f)
            {
                bool fire = false;

                // If the line from satellite to cursor misses a 113-unit circle around the planet,
                // the shot is clear.
                if (Tools.LineCircleIntersect(Globals.Planet.Position, 113f, Globals.Satellite.Position, Target.Position) == false)
                {
                    fire = true;
                }
                else
                {
                    fire = false;

                    Vector2 Intersection1, Intersection2;

                    // Otherwise the line is clipped to a 96-unit circle and sampled from one
                    // intersection to the other in steps of 0.05, looking for the first point that
                    // hits the planet itself.
                    if (Tools.LineCircleIntersect(Globals.Planet.Position, 96f, Globals.Satellite.Position, Target.Position, out Intersection1, out Intersection2))
                    {
                        if (Intersection1 != Vector2.Zero && Intersection2 != Vector2.Zero)
                        {
                            Vector2 Intersection = Vector2.Zero;

                            for (float f = 0f; f <= 1f; f += 0.05f)
                            {
                                Vector2 check = Vector2.Lerp(Intersection1, Intersection2, f);

                                if (Globals.Planet.PointCollision(check) == true)
                                {
                                    Intersection = check;
                                    break;
                                }
                            }

                            // With no hit point, the shot is taken only if the target is nearer to
                            // the satellite than the planet centre; with a hit point, only if the
                            // target is nearer than that point, meaning it sits in front of the
                            // planet.
                            if (Intersection == Vector2.Zero)
                            {
                                Vector2 v = AITarget.Position - Globals.Satellite.Position;

                                if (v.LengthSquared() < (Constants.PlanetPosition - Globals.Satellite.Position).LengthSquared())
                                {
                                    fire = true;
                                }
                            }
                            else
                            {
                                Vector2 v = AITarget.Position - Globals.Satellite.Position;

                                if (v.LengthSquared() < (Intersection - Globals.Satellite.Position).LengthSquared())
                                {
                                    fire = true;
                                }
                            }


                        }
                    }
                }

                if (fire == true)
                {
                    FirePrimaryWeapon(false);
                    AILastShot = 0f;
                    AIShotCount++;
                }
            }

            // After 3 shots the target is added to the ignore list and dropped, so HandleAIInput
            // picks a new one.
            if (AIShotCount >= 3)
            {
                Globals.Game.AddIgnoreSprite(AITarget);
                AITarget = null;
            }

            // Close enough: the cursor snaps to the aim point and stops, so it does not overshoot.
            if (targetVector.Length() < 5f)
            {
                Target.Acceleration = Vector2.Zero;
                Target.Position = AITargetCursorPosition;
            }
            else
            {
                targetVector.Normalize();
                // Otherwise the cursor accelerates toward the aim point at a fixed 4500 per unit
                // of distance.
                Target.Acceleration = targetVector * 4500.0f;

                // While moving, the AI also fires at any live, not ignored asteroid inside the
                // action safe area that crosses an 800-unit ray from the satellite through the
                // cursor, as long as a 110-unit circle around the planet does not block the line
                // to the cursor.
                if (AILastShot >= 0.2f)
                {
                    Vector2 satellitePosition = Globals.Satellite.Position;

                    targetVector = Target.Position - satellitePosition;
                    targetVector.Normalize();

                    Vector2 testPoint = satellitePosition + (targetVector * 800f);

                    foreach (Sprite sprite in Globals.AsteroidManager.Sprites)
                    {
                        if (sprite.Free == true || sprite.DieTime >= 0f || Globals.Game.IsIgnoredSprite(sprite) == true || sprite.InActionSafeArea == false)
                        {
                            continue;
                        }

                        if (Tools.LineCircleIntersect(sprite.Position, Constants.AsteroidCollisionRadius * sprite.Scale, satellitePosition, testPoint) == true)
                        {
                            if (Tools.LineCircleIntersect(Globals.Planet.Position, 110f, Globals.Satellite.Position, Target.Position) == false)
                            {
                                // Each asteroid on the ray calls FirePrimaryWeapon and counts a
                                // shot; the fire interval check in SpawnProjectile limits how many
                                // projectiles actually leave.
                                FirePrimaryWeapon(false);
                                AILastShot = 0f;
                                AIShotCount++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the AI on the plasma canon and keeps or picks its target. A live target updates
        /// the aim point to its current position; a freed or dying one is dropped.
        /// </summary>
        public void HandleAIInput()
        {
            InventoryManager.AISwitchToPlasmaCanon(this);

            if (AITarget != null)
            {
                if (AITarget.Free == true || AITarget.DieTime >= 0f)
                {
                    AITarget = null;
                }
                else
                {
                    AITargetCursorPosition = AITarget.Position;
                }
            }

            // A new choice resets the shot count and shot timer, so the AI waits 0.2 before its
            // first shot. Ships nearest the planet come first, then powerups, then asteroids.
            if (AITarget == null)
            {
                AILastShot = 0f;
                AIShotCount = 0;

                Sprite sprite = Globals.Game.FindClosestShip(Constants.PlanetPosition, 999999f);
                if (sprite != null)
                {
                    AITarget = sprite;
                    return;
                }

                sprite = Globals.Game.FindClosestPowerup(Constants.PlanetPosition, 999999f);
                if (sprite != null)
                {
                    AITarget = sprite;
                    return;
                }

                // Two asteroid candidates are compared, nearest the planet and nearest the
                // satellite, and the one closer to the cursor wins; on equal distance the one
                // nearest the satellite is chosen.
                sprite = Globals.Game.FindClosestAsteroid(Constants.PlanetPosition, 999999f);
                Sprite sprite2 = Globals.Game.FindClosestAsteroid(Globals.Satellite.Position, 999999f);
                if (sprite != null && sprite2 == null)
                {
                    AITarget = sprite;
                    return;
                }
                else if (sprite == null && sprite2 != null)
                {
                    AITarget = sprite2;
                    return;
                }
                else if (sprite != null && sprite2 != null)
                {
                    float distance1, distance2;
                    Vector2 v = sprite.Position - Target.Position;

                    distance1 = v.LengthSquared();
                    distance2 = (sprite2.Position - Target.Position).LengthSquared();

                    if (distance1 < distance2)
                    {
                        AITarget = sprite;
                        return;
                    }
                    else
                    {
                        AITarget = sprite2;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Shared by human and AI input. Allowed while the satellite is alive or launching; in the
        /// tutorial it must also be enabled, and there a refusal returns false without a sound.
        /// </summary>
        private bool FireTractorBeam()
        {
            if (!Tools.IsTutorialState() || (Tools.IsTutorialState() && Globals.TutorialState.AllowTractorBeam))
            {
                if (Globals.Satellite.DeadTime < 0f || Globals.Satellite.Launching)
                {
                    return SpawnTractorBeam();
                }
                else
                {
                    Globals.SoundManager.PlayDeniedSound();
                }
            }

            return false;
        }

        /// <summary>
        /// The gate checks the controlling player's index, while KeyPressed still checks this
        /// player's own index and buttons.
        /// </summary>
        public void HandleBackgroundChangeInput()
        {
            if (Globals.ControllingPlayer.IndexSet == true)
            {

                if (KeyPressed(Controls.UpdateNebulaButtons))
                {
                    Globals.Game.nebulaBackground.RandomizeBackground();
                }
            }
        }

        /// <summary>
        /// Entry point for per-frame input. AI players choose and chase targets; human players
        /// fire, select weapons and steer the cursor. Nothing happens until an index is set.
        /// </summary>
        public void HandleInput()
        {
            if (IndexSet == false)
            {
                return;
            }

            if (AIControlled == true)
            {
                HandleAIInput();

                // double check if target is valid and ignore it
                if (AITarget != null)
                {
                    // A non-powerup target outside the action safe area is ignored from now on;
                    // clearing the aim point makes AIMoveTargetCursor only advance its timers this
                    // frame.
                    if (AITarget is PowerupSprite == false && AITarget.InActionSafeArea == false)
                    {
                        Globals.Game.AddIgnoreSprite(AITarget);
                        AITarget = null;
                        AITargetCursorPosition = Vector2.Zero;
                    }
                }
                else
                {
                    AITargetCursorPosition = Vector2.Zero;
                }

                AIMoveTargetCursor();
            }
            else
            {
                // Fire weapon
                if (KeyDown(Controls.FirePrimaryButtons) == true)
                {
                    FirePrimaryWeapon(false);
                }

                // Secondary fire
                if (KeyPressed(Controls.FireSecondaryButtons) == true)
                {
                    FireSecondaryWeapon(false);
                }

                // Tractor Beam
                if (KeyPressed(Controls.FireTractorBeamButtons) == true)
                {
                    FireTractorBeam();
                }

                // Select weapon
                if (!Tools.IsTutorialState() || (Tools.IsTutorialState() && Globals.TutorialState.AllowPrimarySelect))
                {
                    if (KeyPressed(Controls.CyclePrimaryWeaponButtons) == true)
                    {
                        // A failed cycle, for example with no other weapon to switch to, plays the
                        // denied sound.
                        if (InventoryManager.CyclePrimaryWeapon(this))
                        {
                            Globals.SoundManager.PlayCyclePrimarySound();
                        }
                        else
                        {
                            Globals.SoundManager.PlayDeniedSound();
                        }
                    }
                }

                // Select secondary weapon
                if (!Tools.IsTutorialState() || (Tools.IsTutorialState() && Globals.TutorialState.AllowSecondarySelect))
                {
                    if (KeyPressed(Controls.CycleSecondaryWeaponButtons) == true)
                    {
                        if (InventoryManager.CycleSecondaryWeapon())
                        {
                            Globals.SoundManager.PlayCycleSecondarySound();
                        }
                        else
                        {
                            Globals.SoundManager.PlayDeniedSound();
                        }
                    }
                }

                // Directional pad Move Target
                if (!Tools.IsTutorialState() || (Tools.IsTutorialState() && Globals.TutorialState.AllowTargetMove))
                {
                    // Acceleration is rebuilt from scratch each frame, so releasing all inputs
                    // stops driving the cursor.
                    Target.Acceleration = Vector2.Zero;
                    if (Globals.InputManager.KeyDown(Index, Buttons.DPadUp))
                    {
                        Target.Up();
                    }

                    if (Globals.InputManager.KeyDown(Index, Buttons.DPadRight))
                    {
                        Target.Right();
                    }

                    if (Globals.InputManager.KeyDown(Index, Buttons.DPadDown))
                    {
                        Target.Down();
                    }

                    if (Globals.InputManager.KeyDown(Index, Buttons.DPadLeft))
                    {
                        Target.Left();
                    }


                    // Normalizing keeps diagonal d-pad movement from being faster than straight
                    // movement.
                    if (Target.Acceleration != Vector2.Zero)
                    {
                        Target.Acceleration.Normalize();
                    }

                    // Thumbstick Move Target
                    Vector2 pos;

                    // Only the first entry of the move-cursor button set decides which thumbstick
                    // is read; any other button gives no stick input.
                    switch (Controls.MoveTargetingCursorButtons[0])
                    {
                        case Buttons.LeftStick:

                            pos = Globals.InputManager.LeftThumbStickPosition(Index);
                            break;


                        case Buttons.RightStick:

                            pos = Globals.InputManager.RightThumbStickPosition(Index);
                            break;


                        default:

                            pos = Vector2.Zero;
                            break;
                    }

                    // A moved stick replaces the d-pad direction. Y is negated because the stick
                    // reports up as positive while screen Y grows downward, and the deflection is
                    // not normalized, so a partial push gives a smaller acceleration.
                    if (pos != Vector2.Zero)
                    {

                        Target.Acceleration = new Vector2(pos.X, -pos.Y);
                    }

                    // Both d-pad and stick directions are scaled by the same constant here.
                    Target.Acceleration *= Constants.TargetAcceleration;
                }
            }
        }

        public void DrawTarget(
            SpriteBatch spriteBatch,
            SpriteDefinition targetTexture)
        {
            Target.Draw(spriteBatch, targetTexture);
        }

        #endregion

        #region Private members

        bool aiControlled = false;

        /// <summary>
        /// Vector2.Zero marks "no aim point"; AIMoveTargetCursor returns early on it.
        /// </summary>
        Vector2 AITargetCursorPosition = Vector2.Zero;
        Sprite AITarget = null;
        float AILastShot = 0f;
        float AILastSecondaryShot = 0f;
        /// <summary>
        /// Shots taken at the current AI target; reaching 3 puts the target on the ignore list.
        /// </summary>
        int AIShotCount = 0;

        StringValue playerNameValue;
        StringValue primaryQuantityValue;
        IntValue secondaryQuantityValue;

        /// <summary>
        /// Time left on the current rumble; Update calls Vibrate(false) when it reaches zero.
        /// </summary>
        float vibrationTimer = 0f;


        /// <summary>
        /// Time since the last fire attempt passed the interval check, compared against
        /// Tools.GetProjectileFireInterval.
        /// </summary>
        float lastProjectileTime = 0f;

        #endregion

    }
}
