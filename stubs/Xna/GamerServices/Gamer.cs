// Stand-in for XNA Framework 3.1: Gamer, SignedInGamer and SignedInGamerCollection, the local profiles signed in on the four pads.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();
        private readonly string gamertag;

        internal Gamer(string gamertag)
        {
            this.gamertag = gamertag;
        }

        /// <summary>The profiles signed in now, found by pad.</summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag
        {
            get { return gamertag; }
        }

        public override string ToString()
        {
            return gamertag;
        }

        /// <summary>Signs a local profile in on the pad, after signing out whoever was there; raises SignedIn.</summary>
        internal static SignedInGamer SignIn(PlayerIndex playerIndex, string gamertag)
        {
            SignOut(playerIndex);
            SignedInGamer gamer = new SignedInGamer(gamertag, playerIndex);
            signedInGamers.Set(playerIndex, gamer);
            SignedInGamer.RaiseSignedIn(gamer);
            return gamer;
        }

        /// <summary>Signs out the profile on the pad, if any; raises SignedOut.</summary>
        internal static void SignOut(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = signedInGamers[playerIndex];
            if (gamer == null)
                return;
            signedInGamers.Set(playerIndex, null);
            SignedInGamer.RaiseSignedOut(gamer);
        }
    }

    public sealed class SignedInGamer : Gamer
    {
        private readonly PlayerIndex playerIndex;
        private readonly GamerPrivileges privileges = new GamerPrivileges();
        private readonly GamerPresence presence = new GamerPresence();
        private readonly GameDefaults gameDefaults = new GameDefaults();

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            this.playerIndex = playerIndex;
        }

        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }

        /// <summary>Every local profile here is signed in to LIVE.</summary>
        public bool IsSignedInToLive
        {
            // This stub answers true for every profile, unlike XNA, where a local profile that is
            // not signed in to LIVE reports false.
            get { return true; }
        }

        public GamerPrivileges Privileges
        {
            get { return privileges; }
        }

        public GamerPresence Presence
        {
            get { return presence; }
        }

        public GameDefaults GameDefaults
        {
            get { return gameDefaults; }
        }

        internal static void RaiseSignedIn(SignedInGamer gamer)
        {
            EventHandler<SignedInEventArgs> handler = SignedIn;
            if (handler != null)
                handler(null, new SignedInEventArgs(gamer));
        }

        internal static void RaiseSignedOut(SignedInGamer gamer)
        {
            EventHandler<SignedOutEventArgs> handler = SignedOut;
            if (handler != null)
                handler(null, new SignedOutEventArgs(gamer));
        }
    }

    public sealed class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        private readonly object sync = new object();
        private readonly SignedInGamer[] gamers = new SignedInGamer[4];

        /// <summary>The profile signed in on the pad, or null when nobody is.</summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                lock (sync)
                    return gamers[(int)index];
            }
        }

        internal void Set(PlayerIndex index, SignedInGamer gamer)
        {
            lock (sync)
                gamers[(int)index] = gamer;
        }

        /// <summary>Everyone out, without events: a new session.</summary>
        internal void Clear()
        {
            lock (sync)
                Array.Clear(gamers, 0, gamers.Length);
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            List<SignedInGamer> signedIn = new List<SignedInGamer>();
            lock (sync)
            {
                foreach (SignedInGamer gamer in gamers)
                {
                    if (gamer != null)
                        signedIn.Add(gamer);
                }
            }
            return signedIn.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        private readonly SignedInGamer gamer;

        public SignedInEventArgs(SignedInGamer gamer)
        {
            this.gamer = gamer;
        }

        public SignedInGamer Gamer
        {
            get { return gamer; }
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        private readonly SignedInGamer gamer;

        public SignedOutEventArgs(SignedInGamer gamer)
        {
            this.gamer = gamer;
        }

        public SignedInGamer Gamer
        {
            get { return gamer; }
        }
    }
}
