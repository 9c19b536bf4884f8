using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace AlvaVio
{
    class SimpleMessageBox
    {
        static int? dialogResult = null;

        public static bool Showing { get; set; }

        public static int? ShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon)
        {
            if (Guide.IsVisible)
            {
                // If the guide is already showing, return null and wait for our callback to fire.
                return null;
            }
            else if (dialogResult.HasValue)
            {
                // The guide is not visible, and our callback set the value, now set the value to null and return it.
                int? v = dialogResult;
                dialogResult = null;
                Showing = false;
                return v;
            }
            else if (Showing)
            {
                // The guide is not visible, but we are waiting for our callback to fire so just return null and keep waiting.
                return null;
            }

            // The guide in not visible, nor are we, so show the message box.
            Showing = true;
            Guide.BeginShowMessageBox(title, text, buttons, focusButton, icon,
                                      MessageBoxEnd, null);
            return null;
        }

        static void MessageBoxEnd(System.IAsyncResult result)
        {
            // Result will be button clicked, or null if there was an error showing the dialog.
            dialogResult = Guide.EndShowMessageBox(result);
            if (!dialogResult.HasValue)
            {
                dialogResult = -1;
            }
        }
    }
}
