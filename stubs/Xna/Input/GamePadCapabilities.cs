// Stand-in for XNA Framework 3.1: GamePadCapabilities and GamePadType, what kind of controller sits in a slot.
namespace Microsoft.Xna.Framework.Input
{
    public enum GamePadType
    {
        Unknown = 0,
        GamePad = 1,
    }

    public struct GamePadCapabilities
    {
        private readonly bool isConnected;

        internal GamePadCapabilities(bool isConnected)
        {
            this.isConnected = isConnected;
        }

        public bool IsConnected
        {
            get { return isConnected; }
        }

        /// <summary>A standard pad when one is connected.</summary>
        public GamePadType GamePadType
        {
            get { return isConnected ? GamePadType.GamePad : GamePadType.Unknown; }
        }
    }
}
