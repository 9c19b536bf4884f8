/*
 * An inventory slot holding a powerup type, class and quantity. It round-trips through
 * InventorySaveData, copies from another slot, applies its weapon stats to a Player and draws
 * itself as a 32-pixel icon with a count beside it. The shown count comes from an IntValue that
 * Update and CopyFrom refresh from Quantity, so a change to Quantity appears only after one of
 * those runs. LaserCanon is special: Initialize sets its quantity to 1, and instead of a count it
 * shows a green "8" turned 90 degrees.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;

namespace Guardian
{
	public class InventorySprite : Sprite
	{
		public PowerupType PowerupType;
		public PowerupClass PowerupClass;
		public int Quantity;

		/// <summary>
		/// Holds the count for display with the pattern x{0}.
		/// </summary>
		private IntValue quantityValue;
		
		public InventorySprite()
		{
			InitializeData();
		}
		
		public InventorySprite(PowerupType powerupType, PowerupClass powerupClass)
		{
			this.PowerupType = powerupType;
			this.PowerupClass = powerupClass;
			
			InitializeData();
		}
		
		public InventorySprite(InventorySaveData saveData) : base(saveData.SpriteData)
		{
			this.PowerupType = saveData.PowerupType;
			this.PowerupClass = saveData.PowerupClass;
			this.Quantity = saveData.Quantity;
			
			InitializeData();
		}
		
		/// <summary>
		/// Every constructor calls this, so quantityValue exists before Update, CopyFrom or Draw
		/// uses it.
		/// </summary>
		private void InitializeData()
		{
			this.quantityValue = new IntValue();
			this.quantityValue.FormatValue = "x{0}";
		}
		
		public InventorySaveData GetSaveData()
		{
			InventorySaveData saveData = new InventorySaveData();
			saveData.SpriteData = base.GetSaveData();
			saveData.PowerupType = this.PowerupType;
			saveData.PowerupClass = this.PowerupClass;
			saveData.Quantity = this.Quantity;
			return saveData;
		}
		
		public void CopyFrom(InventorySprite sprite)
		{
			base.CopyFrom(sprite);
			this.PowerupType = sprite.PowerupType;
			this.PowerupClass = sprite.PowerupClass;
			this.Quantity = sprite.Quantity;
			
			// Syncs the shown count right away so a draw before the next Update does not show the
			// old count.
			this.quantityValue.Value = this.Quantity;
		}
		
		public override void Initialize()
		{
			base.Initialize();
			
			// Only LaserCanon is forced to 1; other types keep whatever Quantity they already had.
			if (this.PowerupType == PowerupType.LaserCanon)
			{
				Quantity = 1;
			}
		}
		
		/// <summary>
		/// Sets charge requirement, fire interval, projectile speed and damage for the three weapon
		/// types. RailGun uses the literal speed 500 and damage 10 rather than constants, and any
		/// other type returns with the player unchanged.
		/// </summary>
		public void SetWeaponPower(Player player)
		{
			if (this.PowerupType == PowerupType.LaserCanon)
			{
				player.WeaponChargeRequirement = Constants.LaserCanonChargeRequirement;
				player.WeaponFireInterval = Constants.LaserCanonFireInterval;
				player.WeaponProjectileSpeed = Constants.LaserCanonProjectileSpeed;
				player.WeaponDamage = Constants.LaserCanonDamage;
				
				return;
			}
			
			if (this.PowerupType == PowerupType.PlasmaCanon)
			{
				player.WeaponChargeRequirement = Constants.PlasmaCanonChargeRequirement;
				player.WeaponFireInterval = Constants.PlasmaCanonFireInterval;
				player.WeaponProjectileSpeed = Constants.PlasmaCanonProjectileSpeed;
				player.WeaponDamage = Constants.PlasmaCanonDamage;
				
				return;
			}
			
			if (this.PowerupType == PowerupType.RailGun)
			{
				player.WeaponChargeRequirement = Constants.RailGunChargeRequirement;
				player.WeaponFireInterval = Constants.RailGunFireInterval;
				player.WeaponProjectileSpeed = 500f;
				player.WeaponDamage = 10;
				
				return;
			}
		}
		
		public override void Update(GameTime gameTime)
		{
			// Refreshed before base.Update so the shown count matches Quantity this frame.
			this.quantityValue.Value = this.Quantity;
			
			base.Update(gameTime);
		}
		
		public void Draw(SpriteBatch spriteBatch, Vector2 position)
		{
			// Centers a 32 by 32 box on position; for example, (100, 100) gives a rectangle at
			// (84, 84).
			Rectangle iconRectangle = new Rectangle((int)position.X - 16, (int)position.Y - 16, 32, 32);
			
			// shadow
			Rectangle shadowRect = iconRectangle;
			// The shadow sits 2 pixels right and down and is drawn first so the icon covers most
			// of it.
			shadowRect.Offset(2, 2);
			
			SpriteDefinition def = Tools.GetPowerupTypeTexture(this.PowerupType);
			// Without a texture for the type, a square tinted with the type's color is drawn
			// instead.
			if (def != null)
			{
				Color color = Color.White;
				Vector2 center = new Vector2(def.Bounds.Width / 2, def.Bounds.Height / 2);
				
				spriteBatch.Draw(Globals.WhiteDotTexture, shadowRect, null, Color.Black, 0.0f, new Vector2(0.5f, 0.5f), SpriteEffects.None, 0.0f);
				spriteBatch.Draw(Globals.SpriteSheet.Texture, iconRectangle, def.Bounds, color, this.Rotation, center, SpriteEffects.None, 0.0f);
			}
			else
			{
				Color color = Tools.GetPowerupTypeColor(this.PowerupType);
				
				Vector2 center = new Vector2(0.5f, 0.5f);
				
				spriteBatch.Draw(Globals.WhiteDotTexture, shadowRect, null, Color.Black, 0.0f, center, SpriteEffects.None, 0.0f);
				spriteBatch.Draw(Globals.WhiteDotTexture, iconRectangle, null, color, this.Rotation, center, SpriteEffects.None, 0.0f);
			}
			
			if (this.PowerupType == PowerupType.LaserCanon)
			{
				Vector2 stringSize = Globals.Arial14.MeasureString("8");
				
				Vector2 textOrigin = new Vector2(stringSize.X / 2f, stringSize.Y / 2f);
				// The "8" is placed at the icon's right edge, level with its top, and its origin
				// is centered so the 90-degree turn happens around its middle.
				Vector2 textPosition = new Vector2(iconRectangle.Left + 32, iconRectangle.Y);
				spriteBatch.DrawString(Globals.Arial14, "8", textPosition + Constants.TextShadowOffset, Color.Black, MathHelper.ToRadians(90), textOrigin, 1f, SpriteEffects.None, 0f);
				spriteBatch.DrawString(Globals.Arial14, "8", textPosition, Color.Green, MathHelper.ToRadians(90), textOrigin, 1f, SpriteEffects.None, 0f);
			}
			else
			{
				// The count sits 24 pixels right of the icon's left edge and 18 above its top,
				// with a black copy 2 pixels down and right as a shadow.
				Vector2 quantityPosition = new Vector2(iconRectangle.Left + 24, iconRectangle.Y - 18);
				spriteBatch.DrawString(Globals.Arial16, this.quantityValue.StringValue, quantityPosition + new Vector2(2f, 2f), Color.Black);
				spriteBatch.DrawString(Globals.Arial16, this.quantityValue.StringValue, quantityPosition, Color.Green);
		
			}
		}
	}
}
