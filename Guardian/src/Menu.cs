/*
 * Builds and drives a vertical list of menu entries. Each entry either switches the game to a
 * target state or runs a local callback. Entries are added in order, each placed one separation
 * step below the previous. Update re-evaluates which entries are enabled from the saved-game flags
 * and the storage loading state. Next and previous navigation skips disabled entries with
 * wraparound. Draw lays the entries out afresh inside a caller-supplied rectangle rather than at
 * their stored positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using PlanetLibrary;

namespace Guardian
{
    public class Menu : Sprite
    {
        #region Declarations

        List<MenuItemSprite> menuItems;

        /// <summary>
        /// Offset of the next entry from Position; it grows by Constants.MenuItemSeparation on each
        /// add and returns to zero in Reset.
        /// </summary>
        Vector2 itemPosition;

        public int SelectedIndex { get; set; }
        public GameState PreviousState { get; set; }

        // index to save, in event we want to restore selectedIndex later
        private int saveSelectedIndex;

        public bool ShowBack = false;

        #endregion

        public int MenuItemCount
        {
            get {
                return menuItems.Count;
            }
        }


        #region Initialization

        public Menu()
        {
            menuItems = new List<MenuItemSprite>();
            Reset();
        }
        
        /// <summary>
        /// Clears the items, but anything already holding a returned MenuItemSprite keeps its
        /// reference.
        /// </summary>
        public void Reset()
        {
            itemPosition = Vector2.Zero;
            Position = Constants.MenuPosition;
            SelectedIndex = 0;

            menuItems.Clear();

            PreviousState = GameState.None;
        }

        public void SaveSelected()
        {
            saveSelectedIndex = SelectedIndex;
        }

        public void RestoreSelected()
        {
            SelectMenuItem(saveSelectedIndex);
        }

        public MenuItemSprite AddMenuItem(string text, Color color, GameState targetState, string helpText)
        {
            MenuItemSprite item = new MenuItemSprite();
            item.Initialize(Position + itemPosition, text, color, targetState, helpText);
            menuItems.Add(item);
            itemPosition.Y += Constants.MenuItemSeparation;

            return item;
        }

        public MenuItemSprite AddMenuItem(string text, GameState targetState, string helpText)
        {
            return AddMenuItem(text, Color.White, targetState, helpText);
        }

        public MenuItemSprite AddMenuItem(string text, GameState targetState)
        {
            return AddMenuItem(text, Color.White, targetState, "");
        }

        //
        // a menu item that allows us to perform a local function 
        // when it is selected, instead of proceeding to a new gameState
        //
        public MenuItemSprite AddMenuItem(string text, MenuSelectDelegate menuSelect)
        {
            MenuItemSprite item = new MenuItemSprite();
            item.Initialize(Position + itemPosition,
                text, Color.White, menuSelect);
            menuItems.Add(item);
            itemPosition.Y += Constants.MenuItemSeparation;

            return item;
        }

        #endregion

        #region Logic

        /// <summary>
        /// Deselects the current item before clamping, so SelectedIndex must already point at an
        /// existing item. For example, index 7 with 5 items selects item 4, and -2 selects item 0.
        /// </summary>
        public void SelectMenuItem(int index)
        {
            if (SelectedIndex >= 0)
                menuItems[SelectedIndex].Select(false);

            SelectedIndex = Math.Min(Math.Max(index, 0), menuItems.Count - 1);
            menuItems[SelectedIndex].Select(true);
        }

        /// <summary>
        /// Writes the result into the item's Enabled flag as well as returning it. Any entry is
        /// disabled while storage is not Loaded. Continue entries are disabled when their matching
        /// save is missing. The continue-mode chooser is disabled only when neither save exists
        /// outside trial mode.
        /// </summary>
        public bool MenuItemEnabled(int index)
        {
            MenuItemSprite current = menuItems[index];
            if ((current.TargetState == GameState.StartContinueSingle && Globals.SavedGameSingleExists == false) ||
                (current.TargetState == GameState.StartContinueCooperative && Globals.SavedGameCooperativeExists == false) ||
                (current.TargetState == GameState.SelectContinueMode && Globals.SavedGameSingleExists == false && 
                    Globals.SavedGameCooperativeExists == false && Guide.IsTrialMode == false) ||
                Globals.StorageManager.LoadingState != LoadingState.Loaded)
            {
                current.Enabled = false;
                return false;
            }
            else
            {
                current.Enabled = true;
                return true;
            }
        }

        /// <summary>
        /// The tried counter caps the loop at one full lap. With 3 items all disabled and a start
        /// of 0, it visits 1, 2, 0 and stops on 0, the starting item.
        /// </summary>
        public void NextMenuItem(int startingMenuItem)
        {     
            int index = startingMenuItem;
            int tried = 0;

            // skip any inactive menu items, stopping once every item has been tried
            do
            {
                index = (index + 1) % menuItems.Count;
            } while (MenuItemEnabled(index) == false && ++tried < menuItems.Count);

            SelectMenuItem(index);
        }

        public void NextMenuItem()
        {            
            NextMenuItem(SelectedIndex);
        }

        /// <summary>
        /// Mirrors NextMenuItem backwards, wrapping from 0 to the last index, with the same one-lap
        /// limit.
        /// </summary>
        public void PreviousMenuItem()
        {
            int index = SelectedIndex;
            int tried = 0;
            // Skip any inactive menu items, stopping once every item has been tried
            do
            {
                index--;
                if (index < 0)
                    index = menuItems.Count - 1;
            } while (MenuItemEnabled(index) == false && ++tried < menuItems.Count);

            SelectMenuItem(index);
        }

        /// <summary>
        /// Does not consult Enabled. An entry whose TargetState is None is expected to carry a
        /// MenuSelect callback.
        /// </summary>
        public void MenuItemSelected()
        {
            if (SelectedIndex >= 0 && SelectedIndex < menuItems.Count)
            {
                MenuItemSprite current = menuItems[SelectedIndex];
                if (current.TargetState != GameState.None)
                    Globals.Game.SetGameState(current.TargetState);
                else
                    current.MenuSelect();
            }
            
        }

        public override void Update(GameTime gameTime)
        {
            //
            // refresh the enabled state of every menu item
            // (i.e. continue is disabled if there is no saved game)
            //
            base.Update(gameTime);
            
            // Returns early when the list is empty, so the index-based calls below always have an
            // item to work on.
            if (menuItems.Count == 0)
                return;

            for (int i = 0; i < menuItems.Count; i++)
            {
                MenuItemEnabled(i);
            }

            //
            // Adjust selected menu item, if necessary
            //
            if (MenuItemEnabled(SelectedIndex) == false)
                SelectMenuItem(0);


            foreach (MenuItemSprite item in menuItems)
            {
                item.Update(gameTime);
            }
        }

        

        public void Draw(SpriteBatch spriteBatch, SpriteFont spriteFont, float alpha, Rectangle bounds)
        {
            // Draw all menu items
            Vector2 pos = new Vector2(bounds.Left + 10, bounds.Top + 10);
            foreach (MenuItemSprite item in menuItems)
            {
                item.Draw(spriteBatch, spriteFont, alpha, pos);
                //
                // add extra vertical padding, so mouse coordinates are easier to gauge
                // The actual item rectangle (Bounds) is this height + pos.Y
                //
                pos.Y += Constants.MenuItemSeparation;
            }
            // Draws the Back label 16 pixels in from the right edge. The controller-font glyph ")"
            // is drawn further left at 0.35 scale, its alpha following the interface window alpha.
            if ( ShowBack )
            {
                Vector2 strSize = Globals.Arial14.MeasureString( "Back" );
                Globals.UserInterfaceManager.DrawString(Globals.Arial14, "Back", 
                    new Vector2(bounds.Right - strSize.X - 16, bounds.Bottom - 42));
                spriteBatch.DrawString(Globals.ControllerFont, ")", 
                    new Vector2( bounds.Right - strSize.X - 55, bounds.Bottom - 58),
                    new Color( 1.0f, 1.0f, 1.0f, Globals.UserInterfaceManager.windowAlpha),
                    0, new Vector2() , 0.35f, SpriteEffects.None, 0.0f);
            }
        }

        #endregion
    }
}
