// Stand-in for XNA Framework 3.1: Guide, the system screens (marketplace, sign-in, message box, storage selector), each done at once, and trial mode, which stays on.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
    }

    public static class Guide
    {
        private static volatile bool trialMode = true;

        /// <summary>The game is an unpaid trial: the marketplace sells nothing. Only test code may set it (internal).</summary>
        public static bool IsTrialMode
        {
            get { return trialMode; }
            internal set { trialMode = value; }
        }

        /// <summary>No system screen ever stays on top of the game.</summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        public static bool IsScreenSaverEnabled { get; set; }

        /// <summary>
        /// Opens the marketplace offer for the pad's profile; it closes at once having sold nothing.
        /// Without a signed-in profile allowed to purchase, throws GamerPrivilegeException.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[player];
            if (gamer == null || !gamer.Privileges.AllowPurchaseContent)
                throw new GamerPrivilegeException("A signed-in profile with permission to purchase content is required.");
        }

        /// <summary>Opens the sign-in screen, which closes at once: profiles sign in with the `signin` command.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        /// <summary>Shows a message box that is answered at once with its first button (null when it has none).</summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            int? answer = null;
            if (buttons != null)
            {
                foreach (string button in buttons)
                {
                    answer = 0;
                    break;
                }
            }
            return Complete(answer, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)Finish(result);
        }

        /// <summary>Chooses the storage device at once: the folders under the storage root.</summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)Finish(result);
        }

        private static IAsyncResult Complete(object answer, AsyncCallback callback, object state)
        {
            GuideResult result = new GuideResult(answer, state);
            if (callback != null)
                callback(result);
            return result;
        }

        private static object Finish(IAsyncResult result)
        {
            GuideResult guideResult = result as GuideResult;
            if (guideResult == null)
                throw new ArgumentException("The result does not come from this Guide call.", "result");
            return guideResult.Answer;
        }

        /// <summary>A guide call that completed as it began.</summary>
        private sealed class GuideResult : IAsyncResult
        {
            private readonly object answer;
            private readonly object state;
            private ManualResetEvent waitHandle;

            internal GuideResult(object answer, object state)
            {
                this.answer = answer;
                this.state = state;
            }

            internal object Answer
            {
                get { return answer; }
            }

            public object AsyncState
            {
                get { return state; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get
                {
                    if (waitHandle == null)
                        waitHandle = new ManualResetEvent(true);
                    return waitHandle;
                }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }
        }
    }
}
