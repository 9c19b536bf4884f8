/*
 * Reads high scores, user preferences, two saved games and two planet-data buffers from storage on
 * a background thread and publishes them through public fields. Start launches LoadData on a new
 * thread. LoadData holds a lock on Globals.Game, reads the high-score container first and then the
 * preferences container, and finally sets ThreadComplete to Complete or Error. A failed high-score
 * read is replaced with generated sample tables, so those lists are not left null. A failed
 * preferences-container read leaves whatever fields were already assigned. The worker writes every
 * field with no synchronization beyond that lock, so results should be read only after
 * ThreadComplete leaves Running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;

namespace Guardian
{
    /// <summary>
    /// Holds both the load inputs (device and container name) and the results; calling Start again
    /// on the same instance runs a fresh load that overwrites the result fields.
    /// </summary>
    class LoadDataThread
    {
        //
        // Private members
        //

        private StorageDevice storageDevice;
        /// <summary>
        /// Name of the container opened for preferences, saved games and planet data; high scores
        /// come from the fixed DataConstants container instead.
        /// </summary>
        private string preferencesContainerName;
        /// <summary>
        /// Reference to the most recent worker thread; each Start call replaces it with a new
        /// thread.
        /// </summary>
        System.Threading.Thread loadGameThread;

        //
        // Public members
        //
        public List<HighScore> HighScoresEasy;
        /// <summary>
        /// The eight tables are stored on disk as one list of lists whose order matches these
        /// declarations: single-player Easy to Legendary at indices 0 to 3, cooperative Easy to
        /// Legendary at 4 to 7.
        /// </summary>
        public List<HighScore> HighScoresNormal;
        public List<HighScore> HighScoresHard;
        public List<HighScore> HighScoresLegendary;
        public List<HighScore> HighScoresCooperativeEasy;
        public List<HighScore> HighScoresCooperativeNormal;
        public List<HighScore> HighScoresCooperativeHard;
        public List<HighScore> HighScoresCooperativeLegendary;
        /// <summary>
        /// Once LoadPreferences has run this is not null, because a missing file yields a default
        /// UserPreferences.
        /// </summary>
        public UserPreferences Preferences;
        /// <summary>
        /// Null when the saved-game file is absent; LoadGame assigns it through a ref parameter.
        /// </summary>
        public SavedGame GameSingle;
        public SavedGame GameCooperative;
        /// <summary>
        /// Unlike the saved games, left at its previous value (null for a new instance) when the
        /// file is absent.
        /// </summary>
        public byte[] PlanetDataSingle;
        public byte[] PlanetDataCooperative;
        /// <summary>
        /// Holds a ThreadStateComplete value: Running from construction or Start until LoadData
        /// finishes, then Complete or Error.
        /// </summary>
        public byte ThreadComplete;
        /// <summary>
        /// Message of the last caught failure; a later failure overwrites an earlier one, and Start
        /// does not clear it.
        /// </summary>
        public string ErrorMessage;

        //
        // Constructors and Initializers
        //

        public LoadDataThread(StorageDevice storageDevice, string preferencesContainerName)
        {
            this.storageDevice = storageDevice;
            this.preferencesContainerName = preferencesContainerName;
            // Starts as Running so that a check made before the thread finishes sees the load as
            // unfinished.
            ThreadComplete = ThreadStateComplete.Running;
        }
        public void Start()
        {
            // Needed when an instance is reused, because a previous run left Complete or Error
            // here.
            ThreadComplete = ThreadStateComplete.Running;
            loadGameThread = new Thread(this.LoadData);
            loadGameThread.Start();
        }

        //
        // Load methods
        //
        
        /// <summary>
        /// LoadData is called by the Thread.  It loads high score and game state
        /// from a storage container.
        /// </summary>
        private void LoadData()
        {
            // Set by either inner catch, so it marks any recoverable load failure, including one
            // in the preferences container that has nothing to do with scores.
            bool sampleScores = false;
            try
            {
                // Perform IO intensive code on hardware thread 3
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });

                // Perform the load operation and indicate that the thread
                // is done when the operation is complete so the core
                // game thread will begin rendering the game state
                // again.  Lock the game object during this process
                // so that the game isn't simultaneously trying to 
                // save and load at the same time.
                lock (Globals.Game)
                {
                    using (StorageContainer container = storageDevice.OpenContainer(DataConstants.LocalHighScoresContainerName))
                    {
                        try
                        {
                            LoadHighScores(container);
                        }
                        catch (Exception e)
                        {
                            // XmlSerializer wraps parse failures in an InvalidOperationException
                            // whose InnerException carries the specific cause, so that message is
                            // preferred when present.
                            ErrorMessage = (e.InnerException ?? e).Message;
                            // LoadHighScores assigns the tables one by one, so a failure partway
                            // (for example a file with only five tables) would leave some assigned
                            // and some not; replacing all eight here keeps them consistent.
                            HighScoresEasy = new List<HighScore>();
                            HighScoresNormal = new List<HighScore>();
                            HighScoresHard = new List<HighScore>();
                            HighScoresLegendary = new List<HighScore>();
                            HighScoresCooperativeEasy = new List<HighScore>();
                            HighScoresCooperativeNormal = new List<HighScore>();
                            HighScoresCooperativeHard = new List<HighScore>();
                            HighScoresCooperativeLegendary = new List<HighScore>();
                            // Same multipliers as the missing-file path in LoadHighScores; harder
                            // difficulties and cooperative mode get larger sample scores.
                            AddSampleHighScores(HighScoresEasy, 0.8f, GameMode.SinglePlayer);
                            AddSampleHighScores(HighScoresNormal, 1.0f, GameMode.SinglePlayer);
                            AddSampleHighScores(HighScoresHard, 1.5f, GameMode.SinglePlayer);
                            AddSampleHighScores(HighScoresLegendary, 2.42f, GameMode.SinglePlayer);
                            AddSampleHighScores(HighScoresCooperativeEasy, 0.9f, GameMode.Cooperative);
                            AddSampleHighScores(HighScoresCooperativeNormal, 1.1f, GameMode.Cooperative);
                            AddSampleHighScores(HighScoresCooperativeHard, 1.6f, GameMode.Cooperative);
                            AddSampleHighScores(HighScoresCooperativeLegendary, 2.52f, GameMode.Cooperative);
                            sampleScores = true;
                        }
                    }
                    // Opened even after a high-score failure, so preferences and saves can still
                    // load while the overall result is reported as Error.
                    using (StorageContainer container = storageDevice.OpenContainer(preferencesContainerName))
                    {
                        try
                        {
                            // An exception stops the remaining reads, so any saved game or planet
                            // data after the failing step keeps its prior value.
                            LoadPreferences(container);
                            LoadGame(container, DataConstants.SavedGameSingleFileName, ref GameSingle);
                            LoadGame(container, DataConstants.SavedGameCooperativeFileName, ref GameCooperative);
                            LoadPlanetData(container, DataConstants.PlanetDataSingleFileName, ref PlanetDataSingle);
                            LoadPlanetData(container, DataConstants.PlanetDataCooperativeFileName, ref PlanetDataCooperative);
                        }
                        catch (Exception e)
                        {
                            ErrorMessage = (e.InnerException ?? e).Message;
                            sampleScores = true;
                        }
                    }
                    // If an error occurred, we don't want the outer
                    // IO function to try to open the container
                    if (sampleScores)
                    {
                        ThreadComplete = ThreadStateComplete.Error;
                    }
                    else
                    {
                        ThreadComplete = ThreadStateComplete.Complete;
                    }
                }
            }
            // Something unexpectedly bad happened -- fall back on
            // RAM based game mode
            catch
            {
                // Reached for failures outside the inner handlers, such as opening a container or
                // setting processor affinity; ErrorMessage is not set on this path.
                ThreadComplete = ThreadStateComplete.Error;
            }
        }
        /// <summary>
        /// Appends three fixed entries whose scores are scaled by multiplier and truncated toward
        /// zero by the int cast. With 1.5 the scores are 6214 (4143 × 1.5 = 6214.5), 150 and 112.
        /// Entries are appended, so the list must start empty to end with exactly three.
        /// </summary>
        private void AddSampleHighScores(List<HighScore> highScores, float multiplier, GameMode gameMode)
        {
            HighScore highScore = new HighScore();
            highScore.PlayerName = "Nova";
            highScore.Score = (int)(4143 * multiplier);
            highScore.Wave = 5;
            highScore.Mode = gameMode;
            highScore.Type = GameType.Normal;
            highScores.Add(highScore);

            highScore = new HighScore();
            highScore.PlayerName = "Comet";
            highScore.Score = (int)(100 * multiplier);
            highScore.Wave = 3;
            highScore.Mode = gameMode;
            highScore.Type = GameType.Normal;
            highScores.Add(highScore);

            highScore = new HighScore();
            highScore.PlayerName = "Rookie";
            highScore.Score = (int)(75 * multiplier);
            highScore.Wave = 1;
            highScore.Mode = gameMode;
            highScore.Type = GameType.Normal;
            highScores.Add(highScore);
        }
        private void LoadHighScores(StorageContainer container)
        {
            string filePath = Path.Combine(container.Path, DataConstants.HighScoresFileName);
            // A missing file is treated as a normal first run: sample tables are produced without
            // setting ErrorMessage or an Error state.
            if (!File.Exists(filePath))
            {
                HighScoresEasy = new List<HighScore>();
                HighScoresNormal = new List<HighScore>();
                HighScoresHard = new List<HighScore>();
                HighScoresLegendary = new List<HighScore>();
                HighScoresCooperativeEasy = new List<HighScore>();
                HighScoresCooperativeNormal = new List<HighScore>();
                HighScoresCooperativeHard = new List<HighScore>();
                HighScoresCooperativeLegendary = new List<HighScore>();
                AddSampleHighScores(HighScoresEasy, 0.8f, GameMode.SinglePlayer);
                AddSampleHighScores(HighScoresNormal, 1.0f, GameMode.SinglePlayer);
                AddSampleHighScores(HighScoresHard, 1.5f, GameMode.SinglePlayer);
                AddSampleHighScores(HighScoresLegendary, 2.42f, GameMode.SinglePlayer);
                AddSampleHighScores(HighScoresCooperativeEasy, 0.9f, GameMode.Cooperative);
                AddSampleHighScores(HighScoresCooperativeNormal, 1.1f, GameMode.Cooperative);
                AddSampleHighScores(HighScoresCooperativeHard, 1.6f, GameMode.Cooperative);
                AddSampleHighScores(HighScoresCooperativeLegendary, 2.52f, GameMode.Cooperative);
            }
            else
            {
                using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
                {
                    // The file must deserialize to at least eight inner lists; a shorter list
                    // throws on indexing and LoadData falls back to sample tables, while any lists
                    // past index 7 are ignored.
                    XmlSerializer highScoresSerializer = new XmlSerializer(typeof(List<List<HighScore>>));
                    List<List<HighScore>> highScores = (List<List<HighScore>>)highScoresSerializer.Deserialize(stream);
                    HighScoresEasy = highScores[0];
                    HighScoresNormal = highScores[1];
                    HighScoresHard = highScores[2];
                    HighScoresLegendary = highScores[3];
                    HighScoresCooperativeEasy = highScores[4];
                    HighScoresCooperativeNormal = highScores[5];
                    HighScoresCooperativeHard = highScores[6];
                    HighScoresCooperativeLegendary = highScores[7];
                    stream.Close();
                }
            }
        }
        /// <summary>
        /// Public, unlike the other loaders; a missing file gives a default UserPreferences rather
        /// than null.
        /// </summary>
        public void LoadPreferences(StorageContainer container)
        {
            string filePath = Path.Combine(container.Path, DataConstants.PreferencesFileName);
            if (File.Exists(filePath))
            {
                using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer prefsSerializer = new XmlSerializer(typeof(UserPreferences));
                    Preferences = (UserPreferences)prefsSerializer.Deserialize(stream);
                    stream.Close();
                }
            }
            else
            {
                Preferences = new UserPreferences();
            }
        }
        /// <summary>
        /// Writes through ref directly into GameSingle or GameCooperative; filename arrives
        /// relative and is rebased on the container path.
        /// </summary>
        private void LoadGame(StorageContainer container, string filename, ref SavedGame game)
        {
            filename = Path.Combine(container.Path, filename);
            if (File.Exists(filename))
            {
                using (FileStream stream = File.Open(filename, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer gameSerializer = new XmlSerializer(typeof(SavedGame));
                    game = (SavedGame)gameSerializer.Deserialize(stream);
                    stream.Close();
                }
            }
            else
            {
                // Clears any game left from a previous run of this instance, so an absent file is
                // reported as null.
                game = null;
            }
        }
        /// <summary>
        /// Writes through ref into PlanetDataSingle or PlanetDataCooperative; when the file is
        /// missing, planetData is left untouched.
        /// </summary>
        private void LoadPlanetData(StorageContainer container, string filename, ref byte[] planetData)
        {
            filename = Path.Combine(container.Path, filename);
            if (File.Exists(filename))
            {
                using (FileStream stream = File.Open(filename, FileMode.Open, FileAccess.Read))
                {
                    // The buffer is sized from Constants.PlanetDataSize as X × Y × 4 bytes,
                    // independent of the file length, and the file's bytes are copied into its
                    // start.
                    planetData = new byte[Constants.PlanetDataSize.X * Constants.PlanetDataSize.Y * 4];
                    stream.Read(planetData, 0, (int)stream.Length);
                    stream.Close();
                }
            }
        }
    }
}
