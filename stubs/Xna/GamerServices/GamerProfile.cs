// Stand-in for XNA Framework 3.1: GamerPrivileges, GamerPresence and GameDefaults, what a signed-in local profile may do, shows and prefers.
namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        /// <summary>Profiles here have no parental limits: they may buy.</summary>
        public bool AllowPurchaseContent
        {
            get { return true; }
        }
    }

    public enum GamerPresenceMode
    {
        AtMenu,
        ConfiguringSettings,
        GameOver,
        LocalCoOp,
        Paused,
        Score,
        SinglePlayer,
        TutorialMode,
    }

    /// <summary>What the profile's friends would see it doing; kept, shown to nobody.</summary>
    public sealed class GamerPresence
    {
        internal GamerPresence()
        {
        }

        public GamerPresenceMode PresenceMode { get; set; }

        public int PresenceValue { get; set; }
    }

    public enum GameDifficulty
    {
        Normal,
        Easy,
        Hard,
    }

    /// <summary>The profile's preferred game settings: XNA's defaults, since no profile here sets any.</summary>
    public sealed class GameDefaults
    {
        internal GameDefaults()
        {
        }

        public GameDifficulty GameDifficulty
        {
            get { return GameDifficulty.Normal; }
        }
    }
}
