/*
 * Reads and writes the shared high-score file on a worker thread so the caller's loop keeps
 * running. StartLoad or StartSave resets the status fields and starts a new thread. That thread
 * runs LoadData or SaveData, which opens the global container while holding a lock on
 * Globals.Game, calls the matching file routine and reports the outcome in ThreadComplete and
 * ErrorMessage. Loading groups scores by gamer into UserScores; saving writes AggregateHighScores
 * one encoded score per line, followed by a blank line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Guardian
{
    class TransferGlobalHighScoresThread
    {
        StorageDevice storageDevice;
        Thread processThread;

        /// <summary>
        /// Completion code the caller polls: 0 while the thread runs, 1 on success, 2 on any
        /// failure.
        /// </summary>
        public byte ThreadComplete;

        #region Properties

        /// <summary>
        /// True after StartLoad and false after StartSave, so a caller polling ThreadComplete can
        /// tell which operation finished.
        /// </summary>
        public bool Loading;
        public string ErrorMessage;
        /// <summary>
        /// Must be allocated before StartLoad. Loaded scores are appended to any lists already
        /// here, so loading twice adds every score twice.
        /// </summary>
        public Dictionary<string, List<Highscores.Highscore>> UserScores;
        /// <summary>
        /// Must be non-null before StartSave; its order is the order written to the file.
        /// </summary>
        public List<Highscores.Highscore> AggregateHighScores;
            
        #endregion

        public TransferGlobalHighScoresThread(StorageDevice storageDevice)
        {
            this.storageDevice = storageDevice;
            ThreadComplete = ThreadStateComplete.Running;
        }

        public void StartLoad()
        {
            ThreadComplete = ThreadStateComplete.Running;
            ErrorMessage = "";
            Loading = true;

            processThread = new Thread(LoadData);
            processThread.Start();
        }

        public void StartSave()
        {
            ThreadComplete = ThreadStateComplete.Running;
            ErrorMessage = "";
            Loading = false;

            processThread = new Thread(SaveData);
            processThread.Start();
        }
        
        private void LoadData()
        {
            bool ioError = false;

            try
            {
                // set the processor affinity for this thread
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });
                // Locking Globals.Game keeps this storage access from overlapping any other code
                // that locks the same object.
                lock (Globals.Game)
                {
                    using (StorageContainer container =
                        storageDevice.OpenContainer(DataConstants.GlobalHighScoresContainerName))
                    {
                        // try to load the high scores
                        try
                        {
                            LoadGlobalHighScores(container);
                        }
                        catch (Exception ex)
                        {
                            // Keeps the inner exception's message when there is one, else the
                            // exception's own. The failure code is set only after the using block
                            // has disposed the container.
                            ErrorMessage = (ex.InnerException ?? ex).Message;
                            ioError = true;
                        }
                    }

                    if (ioError)
                        ThreadComplete = ThreadStateComplete.Error;
                    else
                        ThreadComplete = ThreadStateComplete.Complete;    // indicate that thread is done
                }

            }
            catch (Exception ex)
            {
                // Reached when setting affinity, taking the lock or opening the container throws;
                // the message is kept as the save path keeps it.
                ErrorMessage = (ex.InnerException ?? ex).Message;
                ThreadComplete = ThreadStateComplete.Error;    // indicate error occured
            }
        }

        private void SaveData()
        {
            bool ioError = false;

            try
            {
                // set the processor affinity for this thread
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });
                lock (Globals.Game)
                {
                    using (StorageContainer container =
                        storageDevice.OpenContainer(DataConstants.GlobalHighScoresContainerName))
                    {
                        // try to save the global high scores
                        try
                        {
                            SaveGlobalHighScores(container);
                        }
                        catch (Exception ex)
                        {
                            ErrorMessage = (ex.InnerException ?? ex).Message;
                            ioError = true;
                        }
                    }

                    if (ioError)
                        ThreadComplete = ThreadStateComplete.Error;
                    else
                        ThreadComplete = ThreadStateComplete.Complete;    // indicate that thread is done
                }
            }
            catch (Exception ex)
            {
                // Failures outside the file routine, such as opening the container, get the same
                // message rule as those inside it.
                ErrorMessage = (ex.InnerException ?? ex).Message;
                ThreadComplete = ThreadStateComplete.Error;    // indicate error occured
            }
        }

        private void LoadGlobalHighScores(StorageContainer container)
        {
            // construct a fully qualified path to the global high scores file
            string filename = Path.Combine(container.Path, "remote scores.dat");

            // When there is no file yet, UserScores is left unchanged and the load still reports
            // success.
            if (File.Exists(filename))
            {
                using (StreamReader reader = new StreamReader(filename))
                {
                    while (!reader.EndOfStream)
                    {
                        string str = reader.ReadLine();
                        // A blank line ends the data, matching the blank line SaveGlobalHighScores
                        // writes last. For example, a file saved from 3 scores has 4 lines, and
                        // only the first 3 are decoded.
                        if (str == "")
                            break;

                        Highscores.Highscore highscore = new Highscores.Highscore();
                        // Lines that Decode rejects are skipped without raising an error.
                        if (highscore.Decode(str))
                        {

                            // Groups scores by Gamer, creating that gamer's list the first time
                            // the gamer appears.
                            if (!UserScores.ContainsKey(highscore.Gamer))
                                UserScores.Add(highscore.Gamer, new List<Highscores.Highscore>());
                            UserScores[highscore.Gamer].Add(highscore);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// new StreamWriter replaces any existing file, so afterwards the file holds only the
        /// current AggregateHighScores.
        /// </summary>
        private void SaveGlobalHighScores(StorageContainer container)
        {
            // construct a fully qualified path to the high scores file
            string filename = Path.Combine(container.Path, "remote scores.dat");

            // open the file and write the high scores to it
            using (StreamWriter writer = new StreamWriter(filename))
            {
                string str;
                foreach (Highscores.Highscore highscore in AggregateHighScores)
                {
                    str = highscore.Encode();
                    // Null or empty encodings are left out, because an empty line would make the
                    // loader stop early.
                    if (str != null && str != "")
                    {
                        writer.WriteLine(str);
                    }
                }

                // This is the terminating blank line the loader stops at.
                writer.WriteLine();
            }

        }

    }
}
