/*
 * Holds the player's weapon inventory as one list of InventorySprite entries and tracks which
 * primary and which secondary weapon are active. Initialize builds six weapons in a fixed order
 * and calls Reset to give starting quantities and pick defaults; cycling and drawing both walk the
 * list in that order. Active weapons are held as references, and IdentifyActiveWeapons and
 * RestoreActiveWeapons convert them to and from IDs so they can be re-bound after SetSaveData or
 * CopyFrom rebuilds the list. AddPowerup and UseInventory raise and spend quantities; the laser
 * cannon is never consumed, and tutorial mode uses a separate missile count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;

namespace Guardian
{
    public class InventoryManager : DrawableGameComponent
    {
        /// <summary>
        /// Order matters: the Cycle methods step through it by index and DrawSprites stacks it top
        /// to bottom.
        /// </summary>
        List<InventorySprite> inventory;

        public List<InventorySprite> Inventory { get { return inventory; } }

        /// <summary>
        /// References into inventory; they stay null until RestoreActiveWeapons, an Activate method
        /// or a cycle sets them.
        /// </summary>
        public InventorySprite ActivePrimary;
        public InventorySprite ActiveSecondary;

        /// <summary>
        /// Hold the IDs of the active weapons while the list is rebuilt, with -1 meaning none;
        /// RestoreActiveWeapons reads them.
        /// </summary>
        public long ActivePrimaryID { get; set; }
        public long ActiveSecondaryID { get; set; }

        /// <summary>
        /// Secondary ammo spent instead of the real quantities in tutorial mode; see UseInventory
        /// and GetSecondaryQuantity.
        /// </summary>
        public int TutorialMissileInventory;

        public bool DualFire;

        public InventoryManager(Game game)
            : base(game)
        {
            inventory = new List<InventorySprite>();
        }

        public void Initialize(Player player)
        {
            inventory.Add(new InventorySprite(PowerupType.LaserCanon, PowerupClass.Primary));
            inventory.Add(new InventorySprite(PowerupType.PlasmaCanon, PowerupClass.Primary));
            inventory.Add(new InventorySprite(PowerupType.RailGun, PowerupClass.Primary));
            inventory.Add(new InventorySprite(PowerupType.Missile, PowerupClass.Secondary));
            inventory.Add(new InventorySprite(PowerupType.NuclearMissile, PowerupClass.Secondary));
            inventory.Add(new InventorySprite(PowerupType.ShockWave, PowerupClass.Secondary));

            // Each sprite's Position steps 32 down from Globals.InventoryPosition; DrawSprites
            // passes its own positions, 44 apart.
            Vector2 position = Globals.InventoryPosition;
            foreach (InventorySprite sprite in inventory)
            {
                sprite.Initialize();
                sprite.Position = position;
                position.Y += 32;
            }

            // Reset has to run after the list is built, since it sets quantities and picks the
            // active weapons by walking the list.
            Reset(player);

            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        public List<InventorySaveData> GetSaveData()
        {
            List<InventorySaveData> saveData = new List<InventorySaveData>();

            foreach (InventorySprite sprite in inventory)
            {
                // Only entries not marked Free are saved, so a restored list can be shorter than
                // the one saved.
                if (sprite.Free == false)
                {
                    saveData.Add(sprite.GetSaveData());
                }
            }

            return saveData;
        }

        public void SetSaveData(List<InventorySaveData> saveData)
        {
            // Active references are not re-bound here; RestoreActiveWeapons does that from the
            // stored IDs.
            inventory.Clear();
            foreach (InventorySaveData inventoryData in saveData)
            {
                AddSavedInventory(inventoryData);
            }
        }

        /// <summary>
        /// Takes the other player's active IDs first, then fills this list with copies, so
        /// RestoreActiveWeapons looks those IDs up among the copies and falls back to defaults when
        /// none match.
        /// </summary>
        public void CopyFrom(Player player)
        {
            ActivePrimaryID = (player.InventoryManager.ActivePrimary != null) ? player.InventoryManager.ActivePrimary.ID : -1;
            ActiveSecondaryID = (player.InventoryManager.ActiveSecondary != null) ? player.InventoryManager.ActiveSecondary.ID : -1;

            inventory.Clear();

            foreach (InventorySprite inventorySprite in player.InventoryManager.Inventory)
            {
                InventorySprite sprite = new InventorySprite();
                sprite.CopyFrom(inventorySprite);
                inventory.Add(sprite);
            }

            RestoreActiveWeapons(player);
        }

        /// <summary>
        /// Starting loadout: laser 1, missiles 5, shock wave 2, every other entry 0.
        /// </summary>
        public void Reset(Player player)
        {
            foreach (InventorySprite sprite in inventory)
            {
                switch (sprite.PowerupType)
                {
                    case PowerupType.LaserCanon:
                        sprite.Quantity = 1;
                        break;
                    case PowerupType.Missile:
                        sprite.Quantity = 5;
                        break;
                    case PowerupType.ShockWave:
                        sprite.Quantity = 2;
                        break;
                    default:
                        sprite.Quantity = 0;
                        break;
                }
            }

            RestoreActiveWeapons(player);
        }

        public InventorySprite FindInventoryByID(long ID)
        {
            foreach(InventorySprite sprite in Inventory)
            {
                if(sprite.ID == ID)
                {
                    return sprite;
                }
            }
            return null;
        }

        /// <summary>
        /// Records the active weapons as IDs, -1 when none, so RestoreActiveWeapons can find them
        /// again after the list is replaced.
        /// </summary>
        public void IdentifyActiveWeapons()
        {
            ActivePrimaryID = -1;
            if (ActivePrimary != null)
            {
                ActivePrimaryID = ActivePrimary.ID;
            }
            ActiveSecondaryID = -1;
            if (ActiveSecondary != null)
            {
                ActiveSecondaryID = ActiveSecondary.ID;
            }
        }

        public void RestoreActiveWeapons(Player player)
        {
            ActivePrimary = FindInventoryByID(ActivePrimaryID);
            ActiveSecondary = FindInventoryByID(ActiveSecondaryID);

            // Falls back to the laser cannon; weapon power is set only on this path, not when the
            // ID lookup succeeded.
            if(ActivePrimary == null)
            {
                ActivePrimary = FindByPowerupType(PowerupType.LaserCanon);
                if(ActivePrimary != null)
                {
                    ActivePrimary.SetWeaponPower(player);
                }
            }
            if(ActiveSecondary == null)
            {
                // Falls back to missiles whatever their quantity.
                ActiveSecondary = FindByPowerupType(PowerupType.Missile);
            }
        }

        public void AddSavedInventory(InventorySaveData saveData)
        {
            InventorySprite sprite = new InventorySprite(saveData);
            inventory.Add(sprite);
        }

        /// <summary>
        /// Returns the first match, or null when the type has no entry.
        /// </summary>
        public InventorySprite FindByPowerupType(PowerupType powerupType)
        {
            foreach (InventorySprite sprite in inventory)
            {
                if (sprite.PowerupType == powerupType)
                {
                    return sprite;
                }
            }
            return null; 
        }

        /// <summary>
        /// Outside tutorial mode ActiveSecondary must be set, because its Quantity is read
        /// directly.
        /// </summary>
        public int GetSecondaryQuantity()
        {
            if(Globals.TutorialState.TutorialMode)
            {
                return TutorialMissileInventory;
            }
            return ActiveSecondary.Quantity;
        }

        public float GetActivePrimarySpeed()
        {
            if (ActivePrimary == null)
            {
                // Default if nothing ready.
                return 0;
            }
            return GetPrimarySpeed(ActivePrimary.PowerupType);
        }

        public float GetPrimarySpeed(PowerupType powerupType)
        {
            // Laser and plasma use their projectile speed constants; any other type, the rail gun
            // included, gets 1.
            float speed = 1.0f;

            switch (powerupType)
            {
                case PowerupType.LaserCanon:
                    speed = Constants.LaserCanonProjectileSpeed;
                    break;
                case PowerupType.PlasmaCanon:
                    speed = Constants.PlasmaCanonProjectileSpeed;
                    break;
                default:
                    speed = 1.0f;
                    break;
            }

            return speed;
        }

        public float GetPrimaryDamage(PowerupType powerupType)
        {
            // Same mapping as GetPrimarySpeed, but for damage multipliers; unlisted types get 1.
            float damageMultiplier = 1.0f;

            switch (powerupType)
            {
                case PowerupType.LaserCanon:
                    damageMultiplier = Constants.LaserCanonDamage;
                    break;
                case PowerupType.PlasmaCanon:
                    damageMultiplier = Constants.PlasmaCanonDamage;
                    break;
                default:
                    damageMultiplier = 1.0f;
                    break;
            }

            return damageMultiplier;
        }

        public void AddPowerup(Player player, PowerupSprite powerup)
        {
            // Escape pods only count toward PodsRescued and show their name; they never enter the
            // inventory.
            if (powerup.PowerupType == PowerupType.EscapePod)
            {
                Globals.State.PodsRescued++;
                Globals.SoundManager.PlayInventoryAddSound();
                Globals.ScoreSpriteManager.SpawnScoreSprite(Globals.Planet.Position, Tools.GetPowerupString(powerup.PowerupType), Color.White, 1.5f);
                return;
            }

            // Null for types with no entry; non-Energy powerups of such types are then ignored,
            // with no sound or score text.
            InventorySprite inventory = FindByPowerupType(powerup.PowerupType);

            // Energy powerups change capped charge values; for example, ShieldChargeMax at 1.95
            // becomes min(2.05, 2.0) = 2.0. Energy types not listed below still play the sound and
            // show their name.
            if (powerup.PowerupClass == PowerupClass.Energy)
            {
                switch (powerup.PowerupType)
                {
                    case PowerupType.ShieldEnergy:
                        Globals.State.ShieldCharge = Math.Min(Globals.State.ShieldCharge + 0.2f, Globals.State.ShieldChargeMax);
                        break;
                    case PowerupType.ShieldChargeRate:
                        Globals.State.ShieldChargeRate = Math.Min(Globals.State.ShieldChargeRate += 0.0025f, 0.01f);
                        break;
                    case PowerupType.ShieldMaxEnergy:
                        Globals.State.ShieldChargeMax = Math.Min(Globals.State.ShieldChargeMax + 0.1f, 2.0f);
                        break;
                    case PowerupType.PrimaryEnergy:
                        player.WeaponCharge = Math.Min(player.WeaponCharge + 0.2f, player.WeaponChargeMax);
                        break;
                    case PowerupType.PrimaryChargeRate:
                        player.WeaponChargeRate = Math.Min(player.WeaponChargeRate + 0.05f, 0.3f);
                        break;
                    case PowerupType.PrimaryMaxEnergy:
                        player.WeaponChargeMax = Math.Min(player.WeaponChargeMax + 0.1f, 1.5f);
                        break;
                }

                Globals.SoundManager.PlayInventoryAddSound();
                Globals.ScoreSpriteManager.SpawnScoreSprite(Globals.Planet.Position, Tools.GetPowerupString(powerup.PowerupType), Color.White, 1.5f);
            }
            else if (inventory != null)
            {
                if (powerup.PowerupClass == PowerupClass.Primary)
                {
                    inventory.Quantity += powerup.Quantity;
                }
                else
                {
                    inventory.Quantity += powerup.Quantity;
                    // A quantity equal to the amount just added means it was 0 before (for
                    // example, 5 missiles picked up from 0 gives 5 == 5); with no active secondary
                    // yet, cycling selects the first stocked secondary in list order.
                    if(inventory.Quantity == powerup.Quantity && this.ActiveSecondary == null)
                    {
                        //
                        // first time ... switch
                        //
                        CycleSecondaryWeapon();
                    }
                }

                Globals.SoundManager.PlayInventoryAddSound();

                // The score text shows the amount picked up, as the name followed by x5 for five.
                string score = Tools.GetPowerupString(powerup.PowerupType) + " x" + powerup.Quantity.ToString();
                Globals.ScoreSpriteManager.SpawnScoreSprite(Globals.Planet.Position, score, Color.White, 1.5f);
            }
        }

        public bool UseInventory(PowerupType powerupType)
        {
            // Laser cannon shots never reduce any count.
            if (powerupType == PowerupType.LaserCanon)
            {
                // Handle unlimited ammo cases e.g. LaserCanon 
                return true;
            }

            InventorySprite inventory = FindByPowerupType(powerupType);
            if (inventory == null)
            {
                return false;
            }

            // In tutorial mode real quantities are untouched: secondaries spend
            // TutorialMissileInventory, and primaries always succeed.
            if (Tools.IsTutorialState())
            {
                // Limit tutorial missile count.
                if (inventory.PowerupClass == PowerupClass.Secondary)
                {
                    if (this.TutorialMissileInventory <= 0)
                    {
                        return false;
                    }
                    TutorialMissileInventory--;
                }
                return true;
            }

            // The count never goes below 0; at 0 the use is refused.
            if (inventory.Quantity <= 0)
            {
                return false;
            }

            inventory.Quantity--;
            return true;
        }

        public void ActivateLaserCanon(Player player)
        {
            ActivePrimary = FindByPowerupType(PowerupType.LaserCanon);
            if (ActivePrimary != null)
            {
                ActivePrimary.SetWeaponPower(player);
            }
        }

        public void ActivatePlasmaCanon(Player player)
        {
             ActivePrimary = FindByPowerupType(PowerupType.PlasmaCanon);
            if (ActivePrimary != null)
            {
                ActivePrimary.SetWeaponPower(player);
            }
        }

        /// <summary>
        /// Does nothing when plasma is already active; it switches only with more than 10 plasma
        /// rounds in stock, and then plays the cycle sound.
        /// </summary>
        public void AISwitchToPlasmaCanon(Player player)
        {
            if((this.ActivePrimary != null) && (this.ActivePrimary.PowerupType == PowerupType.PlasmaCanon))
            {
                return;
            }

            InventorySprite inventory = FindByPowerupType(PowerupType.PlasmaCanon);
            if ((inventory != null) && (inventory.Quantity > 10))
            {
                ActivatePlasmaCanon(player);
                Globals.SoundManager.PlayCyclePrimarySound();
            }
        }

        public void ActivateMissiles(Player player)
        {
            // Selects missiles even at zero quantity, or null if there is no missile entry.
            ActiveSecondary = FindByPowerupType(PowerupType.Missile);
        }

        /// <summary>
        /// Searches forward from the active primary, wrapping, for the next Primary entry with
        /// Quantity above 0. The active one is never re-picked, so with no other stocked primary it
        /// returns false and ActivePrimary stays unchanged. With no active primary, or one not in
        /// the list since IndexOf then gives -1, it scans once from index 0 to the end. Example
        /// with the initial order and laser active at 0: plasma at 0 rounds is skipped, and a rail
        /// gun at index 2 with 3 rounds is chosen.
        /// </summary>
        public bool CyclePrimaryWeapon(Player player)
        {
            int ActiveIndex = -1;
            if (ActivePrimary != null)
            {
                ActiveIndex = inventory.IndexOf(ActivePrimary);
            }
            int startIndex = ActiveIndex;

            do
            {
                ActiveIndex = (ActiveIndex + 1) % inventory.Count;
                // Coming back to the starting index means a full lap found nothing.
                if ((startIndex >= 0) && (ActiveIndex == startIndex))
                {
                    // We wrapped all around ... return false ;
                    return false;
                }

                InventorySprite sprite = inventory[ActiveIndex];
                if ((sprite.PowerupClass == PowerupClass.Primary) && (sprite.Quantity > 0))
                {
                    ActivePrimary = sprite;
                    ActivePrimary.SetWeaponPower(player);
                    return true;
                }
            } while ((startIndex != -1) || (ActiveIndex != (inventory.Count-1)));

            return false;
        }

        /// <summary>
        /// Same search as CyclePrimaryWeapon, over Secondary entries, without setting weapon power.
        /// </summary>
        public bool CycleSecondaryWeapon()
        {
            int ActiveIndex = -1;
            if (ActiveSecondary != null)
            {
                ActiveIndex = inventory.IndexOf(ActiveSecondary);
            }

            int startIndex = ActiveIndex;
            do
            {
                ActiveIndex = (ActiveIndex + 1) % inventory.Count;
                if ((startIndex >= 0) && (ActiveIndex == startIndex))
                {
                    // We wrapped all around ... return false ;
                    return false;
                }

                InventorySprite sprite = inventory[ActiveIndex];
                if ((sprite.PowerupClass == PowerupClass.Secondary) && (sprite.Quantity > 0))
                {
                    ActiveSecondary = sprite;
                    return true;
                }
            } while ((startIndex != -1) || (ActiveIndex != (inventory.Count - 1)));

            return false;
        }


        #region Update
        public override void Update(GameTime gameTime)
        {
            foreach (InventorySprite sprite in inventory)
            {
                // Free entries are skipped.
                if (sprite.Free == false)
                {
                    sprite.Update(gameTime);
                }
            }

            base.Update(gameTime);
        }
        #endregion

        #region DrawSprites
        public void DrawSprites(Vector2 hudPosition, SpriteBatch spriteBatch)
        {
            if (!Globals.ShowInventory)
            {
                return;
            }

            // Drawing starts 32 right and 400 down from hudPosition; escape pods and Free entries
            // take no slot, so the drawn entries stay 44 apart with no gaps.
            Vector2 position = hudPosition + new Vector2(32, 400);
            foreach (InventorySprite sprite in inventory)
            {
                if ((sprite.Free == false) && (sprite.PowerupType != PowerupType.EscapePod))
                {
                    sprite.Draw(spriteBatch, position);
                    position.Y += 44;
                }
            }
        }
        #endregion
    }
}
