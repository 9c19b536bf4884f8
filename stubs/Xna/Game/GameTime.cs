// Stand-in for XNA Framework 3.1: GameTime, the game and real clocks handed to Update and Draw.
using System;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime()
        {
        }

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalRealTime = totalRealTime;
            ElapsedRealTime = elapsedRealTime;
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        /// <summary>Game time since the last update: one fixed step.</summary>
        public TimeSpan ElapsedGameTime { get; internal set; }

        public TimeSpan TotalGameTime { get; internal set; }

        public TimeSpan ElapsedRealTime { get; internal set; }

        public TimeSpan TotalRealTime { get; internal set; }
    }
}
