namespace Guardian
{
    /// <summary>
    /// Constant values for data storage locations
    /// </summary>
    public static class DataConstants
    {
        /// <summary>
        /// Container name for local high scores
        /// </summary>
        public const string LocalHighScoresContainerName = "Guardian Local Scores";

        /// <summary>
        /// Container name for global high scores
        /// </summary>
        public const string GlobalHighScoresContainerName = "Guardian Global Scores";

        /// <summary>
        /// file name for high scores
        /// </summary>
        public const string HighScoresFileName = "HighScores.xml";
                
        /// <summary>
        /// Container name for preferences information
        /// </summary>
        public const string PreferencesContainerName = "Guardian Preferences";

        /// <summary>
        /// File name for preferences information
        /// </summary>
        public const string PreferencesFileName = "Preferences.xml";
        
        /// <summary>
        /// Constant name for saved game file
        /// </summary>
        public const string SavedGameSingleFileName = "SavedGameSingle.xml";

        /// <summary>
        /// Constant name for saved game file
        /// </summary>
        public const string SavedGameCooperativeFileName = "SavedGameCooperative.xml";

        /// <summary>
        /// Constant name for planet data file
        /// </summary>
        public const string PlanetDataSingleFileName = "PlanetDataSingle.dat";

        /// <summary>
        /// Constant name for planet data file
        /// </summary>
        public const string PlanetDataCooperativeFileName = "PlanetDataCooperative.dat";

    }
}
