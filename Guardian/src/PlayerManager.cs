/*
 * Keeps the list of local players in a session and fans calls out to each one for input, update,
 * drawing, presence, vibration and game over. A separate list of players rebuilt from save data
 * lets returning players recover their earlier state, matched by player name. Readiness and
 * connection checks run over the whole list. Powerups are dealt out round-robin through a shared
 * recipient index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Guardian
{
    public class PlayerManager : GameComponent
    {
        /// <summary>
        /// Position in players of the next powerup recipient. RemovePlayer, ResetPlayers and Reset
        /// keep it inside the list's range.
        /// </summary>
        int nextPowerupRecipientIndex;

        public SpriteBatch ExternalSpriteBatch { get; set; }
        List<Player> players;
        public List<Player> Players
        {
            get { return players; }
        }

        List<Player> previousPlayers;
        public List<Player> PreviousPlayers
        {
            get { return previousPlayers; }
        }

        public PlayerManager(Game game)
            : base(game)
        {
            players = new List<Player>();
            previousPlayers = new List<Player>();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public void IdentifyActiveWeapons()
        {
            foreach (Player player in players)
            {
                player.InventoryManager.IdentifyActiveWeapons();
            }
        }

        /// <summary>
        /// The player is initialized, loaded and reset before its index is set. The gamer tag
        /// becomes its name only when a gamer is signed in on that controller. The player is not
        /// added to the list.
        /// </summary>
        public Player CreatePlayer(PlayerIndex index)
        {
            Player player = new Player();
            player.Initialize();
            player.LoadContent(ExternalSpriteBatch);
            player.Reset();
            player.Index = index;
            player.IndexSet = true;

            if (SignedInGamer.SignedInGamers[index] != null)
            {
                player.PlayerNameValue.Value = SignedInGamer.SignedInGamers[index].Gamertag;
            }

            return player;
        }

        public void AddPlayer(Player player)
        {
            players.Add(player);
        }

        public void RemovePlayer(Player player)
        {
            players.Remove(player);

            // Removing a player can leave the index past the end, for example at 2 when only two
            // players remain, so it wraps to 0.
            if (nextPowerupRecipientIndex >= players.Count)
            {
                nextPowerupRecipientIndex = 0;
            }

            // A lone remaining player loses ready status, in line with PlayersAreReady needing at
            // least two players.
            if (players.Count == 1)
            {
                players[0].ReadyForGame = false;
            }
        }

        public void RemovePlayers()
        {
            players.Clear();
        }

        public Player AddPlayer(PlayerIndex index)
        {
            Player player = CreatePlayer(index);
            players.Add(player);
            return player;
        }

        public void ClearPreviousPlayers()
        {
            previousPlayers.Clear();
        }

        /// <summary>
        /// Saved players go only into previousPlayers, where MatchPreviousPlayer draws on them.
        /// They are never loaded or added to the active list.
        /// </summary>
        public void AddSavedPlayer(PlayerSaveData saveData)
        {
            Player player = new Player();
            player.Initialize();
            player.SetSaveData(saveData);
            previousPlayers.Add(player);
        }

        /// <summary>
        /// Resetting first means a player with no matching name starts fresh. When names match, the
        /// first match in previousPlayers is copied and the search stops.
        /// </summary>
        public void MatchPreviousPlayer(Player player)
        {
            player.Reset();

            foreach (Player previousPlayer in previousPlayers)
            {
                if (previousPlayer.PlayerNameValue.Value.Equals(player.PlayerNameValue.Value))
                {
                    player.CopyFrom(previousPlayer);
                    break;
                }
            }
        }

        public void MatchPreviousPlayers()
        {
            // Iterates the global manager's player list rather than this instance's field.
            foreach (Player player in Globals.PlayerManager.Players)
            {
                MatchPreviousPlayer(player);
            }
        }

        public void LoadContent()
        {
            foreach (Player player in players)
            {
                player.LoadContent(ExternalSpriteBatch);
            }
        }

        public void ResetMultiplayer()
        {
            players.Clear();
        }

        public void ResetPlayers()
        {
            nextPowerupRecipientIndex = 0;
            foreach (Player player in players)
            {
                player.Reset();
            }
        }

        /// <summary>
        /// Clears index assignments and the global controlling player and game owner. The players
        /// themselves stay in the list.
        /// </summary>
        public void Reset()
        {
            nextPowerupRecipientIndex = 0;
            ResetPlayers();

            foreach (Player player in players)
            {
                player.IndexSet = false;
            }

            Globals.ControllingPlayer = null;
            Globals.GameOwner = null;
        }

        public void ResetPlayerTargets()
        {
            foreach (Player player in players)
            {
                player.Target.Reset();
            }
        }

        public void StopTargetingCursor()
        {
            foreach (Player player in players)
            {
                player.Target.Stop();
            }
        }

        /// <summary>
        /// At least two players are needed, and each one must have joined and be ready.
        /// </summary>
        public bool PlayersAreReady()
        {
            if (players.Count < 2)
            {
                return false;
            }

            foreach (Player player in players)
            {
                if (player.JoinedGame == false)
                {
                    return false;
                }

                if (player.ReadyForGame == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An empty list counts as reconnected.
        /// </summary>
        public bool PlayersReconnected()
        {
            foreach (Player player in players)
            {
                if (player.IsReconnected() == false)
                {
                    return false;
                }
            }

            return true;
        }

        public bool PlayersDisconnected()
        {
            foreach (Player player in players)
            {
                if (player.IsDisconnected())
                {
                    return true;
                }
            }

            return false;
        }

        public void GameOver()
        {
            foreach (Player player in players)
            {
                player.GameOver();
            }
        }

        public void VibratePlayers()
        {
            foreach (Player player in players)
            {
                player.Vibrate();
            }
        }

        public Player FindByID(long ID)
        {
            foreach (Player player in players)
            {
                if (player.ID == ID)
                {
                    return player;
                }
            }

            return null;
        }

        public Player FindByIndex(PlayerIndex index)
        {
            foreach (Player player in players)
            {
                if (player.Index == index)
                {
                    return player;
                }
            }

            return null;
        }

        public Player FindOrAddByIndex(PlayerIndex index)
        {
            Player player = FindByIndex(index);

            if (player == null)
            {
                player = AddPlayer(index);
            }

            return player;
        }

        public void UpdatePresence()
        {
            foreach (Player player in players)
            {
                player.UpdatePresence();
            }
        }

        public void UpdateHudTransparency()
        {
            foreach (Player player in players)
            {
                player.UpdateHudTransparency();
            }
        }

        void HandleInput(Player player)
        {
            if (Globals.State.State == GameState.NextWaveWait)
            {
                return;
            }

            if (Globals.State.GameOver)
            {
                return;
            }
            
            // A non-negative InputDelay is a running timer. Once it reaches 0.75 seconds it is set
            // to -1, which turns the delay off so later calls skip this block. Until then, input
            // is ignored.
            if (player.InputDelay >= 0)
            {
                player.InputDelay += Globals.ElapsedTime;
                if (player.InputDelay >= .75f)
                {
                    player.InputDelay = -1;
                }
                else
                {
                    return;
                }
            }

            // Input is also ignored while the satellite is free.
            if (Globals.Satellite.Free)
            {
                return;
            }

            player.HandleInput();
        }

        public void HandlePlayerInput()
        {
            foreach (Player player in players)
            {
                HandleInput(player);
            }
        }

        public void Update(GameTime gameTime)
        {
            foreach (Player player in players)
            {
                player.Update(gameTime);
            }
        }

        public void DrawPlayerTargets()
        {
            int index;
            foreach (Player player in players)
            {
                // A player's target texture is picked by its position in the list, so removing a
                // player shifts the textures of those after it.
                index = players.IndexOf(player);
                if (index >= 0)
                {
                    player.DrawTarget(ExternalSpriteBatch, Globals.TargetTexture[index]);
                }
            }
        }

        /// <summary>
        /// Returns the first player, in list order, who pressed Start, or null.
        /// </summary>
        public Player CheckPause()
        {
            foreach (Player player in players)
            {
                if (Globals.InputManager.KeyPressed(player.Index, Microsoft.Xna.Framework.Input.Buttons.Start))
                {
                    return player;
                }
            }

            return null;
        }

        /// <summary>
        /// The powerup goes to the player at nextPowerupRecipientIndex, whatever owningPlayer is.
        /// </summary>
        public void SplitPowerup(Player owningPlayer, PowerupSprite powerup)
        {
            if (nextPowerupRecipientIndex >= 0 &&
                nextPowerupRecipientIndex < players.Count)
            {
                players[nextPowerupRecipientIndex].InventoryManager.AddPowerup(players[nextPowerupRecipientIndex], powerup);
                // Only weapon-class powerups and the primary charge and energy types move the turn
                // on. Other powerups leave the next one going to the same player.
                if (powerup.PowerupClass == PowerupClass.Primary ||
                    powerup.PowerupClass == PowerupClass.Secondary ||
                    powerup.PowerupType == PowerupType.PrimaryChargeRate ||
                    powerup.PowerupType == PowerupType.PrimaryEnergy ||
                    powerup.PowerupType == PowerupType.PrimaryMaxEnergy)
                {
                    // With three players, index 2 wraps to 0.
                    nextPowerupRecipientIndex = (nextPowerupRecipientIndex + 1) % players.Count;
                }
            }
        }
    }
}
