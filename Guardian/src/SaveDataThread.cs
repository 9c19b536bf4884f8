using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;

namespace Guardian
{
    class SaveDataThread
    {
        //
        // Private members
        //
        private StorageDevice storageDevice;
        public StorageDevice StorageDevice
        {
            get { return storageDevice; }
            set { storageDevice = value; }
        }
        private string preferencesContainerName;
        System.Threading.Thread saveGameThread;

        //
        // Public members
        //
        public List<HighScore> HighScoresEasy;
        public List<HighScore> HighScoresNormal;
        public List<HighScore> HighScoresHard;
        public List<HighScore> HighScoresLegendary;
        public List<HighScore> HighScoresCooperativeEasy;
        public List<HighScore> HighScoresCooperativeNormal;
        public List<HighScore> HighScoresCooperativeHard;
        public List<HighScore> HighScoresCooperativeLegendary;
        public UserPreferences Preferences;
        public SavedGame Game;
        public byte[] PlanetData;
        public GameMode GameMode;
        public bool SaveHighScoreData;
        public bool SavePreferenceData;
        public bool SaveGameData;
        public bool RemoveSingleGameData;
        public bool RemoveCooperativeGameData;
        public byte ThreadComplete;
        public string ErrorMessage;

        //
        // Constructors and Initializers
        //

        public SaveDataThread(StorageDevice storageDevice, string preferencesContainerName)
        {
            this.storageDevice = storageDevice;
            this.preferencesContainerName = preferencesContainerName;
            ThreadComplete = ThreadStateComplete.Running;
        }
        public void Start()
        {
            ThreadComplete = ThreadStateComplete.Running;
            saveGameThread = new Thread(this.SaveData);
            saveGameThread.Start();
        }

        //
        // Save methods
        //
        
        /// <summary>
        /// SaveData is called by the Thread.  It saves the high score and game state
        /// to a storage container.
        /// </summary>
        private void SaveData()
        {
            try
            {
                // Perform IO intensive code on hardware thread 3
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });

                // Perform the save operation and indicate that the thread
                // is done when the operation is complete so the core
                // game thread will begin rendering the game state
                // again.  Lock the game object during this process
                // so that the game isn't simultaneously trying to 
                // save and load at the same time.
                lock (Globals.Game)
                {
                    if (SaveHighScoreData)
                    {
                        using (StorageContainer scoreContainer = storageDevice.OpenContainer(DataConstants.LocalHighScoresContainerName))
                        {
                            try
                            {
                                SaveHighScores(scoreContainer);
                            }
                            catch (Exception e)
                            {
                                ErrorMessage = (e.InnerException ?? e).Message;
                                ThreadComplete = ThreadStateComplete.Error;
                                return;
                            }
                        }
                    }
                    using (StorageContainer container = storageDevice.OpenContainer(preferencesContainerName))
                    {
                        try
                        {
                            if (SavePreferenceData)
                            {
                                SavePreferences(container);
                            }
                            if (RemoveSingleGameData)
                            {
                                DeleteGame(container, GameMode.SinglePlayer);
                            }
                            else if (RemoveCooperativeGameData)
                            {
                                DeleteGame(container, GameMode.Cooperative);
                            }
                            else if (SaveGameData)
                            {
                                SaveGame(container);
                                SavePlanetData(container);
                            }
                        }
                        catch (Exception e)
                        {
                            ErrorMessage = (e.InnerException ?? e).Message;
                            ThreadComplete = ThreadStateComplete.Error;
                            return;
                        }
                    }
                    ThreadComplete = ThreadStateComplete.Complete;
                }
            }
            // Something unexpectedly bad happened -- fall back on
            // RAM based game mode
            catch (Exception)
            {
                ThreadComplete = ThreadStateComplete.Error;
            }
        }

        /// <summary>
        /// This method handles saving the high scores to the
        /// high score file.
        /// </summary>
        /// <param name="container">Container with the high scores to save</param>
        public void SaveHighScores(StorageContainer container)
        {
            string filename = Path.Combine(container.Path, DataConstants.HighScoresFileName);

            // Open the file, creating it if necessary
            using (FileStream stream = File.Open(filename, FileMode.Create))
            {
                // Convert the object to XML data and put it in the stream
                XmlSerializer scoreSerializer = new XmlSerializer(typeof(List<List<HighScore>>));
                List<List<HighScore>> highScores = new List<List<HighScore>>();
                highScores.Add(HighScoresEasy);
                highScores.Add(HighScoresNormal);
                highScores.Add(HighScoresHard);
                highScores.Add(HighScoresLegendary);
                highScores.Add(HighScoresCooperativeEasy);
                highScores.Add(HighScoresCooperativeNormal);
                highScores.Add(HighScoresCooperativeHard);
                highScores.Add(HighScoresCooperativeLegendary);
                scoreSerializer.Serialize(stream, highScores);

                // Close the file
                stream.Close();
            }
        }
        
        /// <summary>
        /// This method handles saving the user preferences to the
        /// preference file.
        /// </summary>
        /// <param name="container">Container with the preferences to save</param>
        private void SavePreferences(StorageContainer container)
        {
            string filename = Path.Combine(container.Path, DataConstants.PreferencesFileName);

            // Open the file, creating it if necessary
            using (FileStream stream = File.Open(filename, FileMode.Create))
            {
                // Convert the object to XML data and put it in the stream
                XmlSerializer prefsSerializer = new XmlSerializer(typeof(UserPreferences));
                prefsSerializer.Serialize(stream, Preferences);

                // Close the file
                stream.Close();
            }
        }

        /// <summary>
        /// This method handles saving the saved game data to the
        /// saved game file.
        /// </summary>
        /// <param name="container">Container with the saved game to save</param>
        private void SaveGame(StorageContainer container)
        {
            string filename;
            if (Game.GameMode == GameMode.SinglePlayer)
            {
                filename = Path.Combine(container.Path, DataConstants.SavedGameSingleFileName);
            }
            else
            {
                filename = Path.Combine(container.Path, DataConstants.SavedGameCooperativeFileName);
            }

            using (FileStream stream = File.Open(filename, FileMode.Create))
            {
                // Convert the object to XML data and put it in the stream
                XmlSerializer gameSerializer = new XmlSerializer(typeof(SavedGame));
                gameSerializer.Serialize(stream, Game);

                // Close the file
                stream.Close();
            }
        }
        private void DeleteGame(StorageContainer container, GameMode gameMode)
        {
            string filename;
            if (gameMode == GameMode.SinglePlayer)
            {
                filename = Path.Combine(container.Path, DataConstants.SavedGameSingleFileName);
            }
            else
            {
                filename = Path.Combine(container.Path, DataConstants.SavedGameCooperativeFileName);
            }
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
            if (gameMode == GameMode.SinglePlayer)
            {
                filename = Path.Combine(container.Path, DataConstants.PlanetDataSingleFileName);
            }
            else
            {
                filename = Path.Combine(container.Path, DataConstants.PlanetDataCooperativeFileName);
            }
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
        }
        private void SavePlanetData(StorageContainer container)
        {
            string filename;
            if (this.GameMode == GameMode.SinglePlayer)
            {
                filename = Path.Combine(container.Path, DataConstants.PlanetDataSingleFileName);
            }
            else
            {
                filename = Path.Combine(container.Path, DataConstants.PlanetDataCooperativeFileName);
            }

            using (FileStream stream = File.Open(filename, FileMode.Create))
            {
                // Write the planet data to the stream
                stream.Write(PlanetData, 0, PlanetData.Length);

                // Close the file
                stream.Close();
            }
        }
    }
}
