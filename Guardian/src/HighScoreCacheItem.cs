/*
 * Holds one high-score row, with every column already a string.
 */
namespace Guardian
{
    public struct HighScoreCacheItem
    {
        public string Number;
        public string Player;
        public string Score;
        public string Wave;
    }
}
