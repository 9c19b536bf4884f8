/*
 * Keeps the shared high-score table, best score first, in memory and in the global scores file.
 * ReloadData and new scores go through a TransferGlobalHighScoresThread, one at a time; Update
 * follows it and raises HighscoresChanged when it ends. Scores set while no device is chosen, or
 * while a transfer runs, are kept in unsaved and written by the next save.
 */
using System.Collections.Generic;
using System.Linq;
using Guardian;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using GameDifficulty = Guardian.GameDifficulty;

namespace Highscores
{
    public class HighscoreComponent : GameComponent
    {
        public static HighscoreComponent Global;

        public event HighscoresChanged HighscoresChanged;

        StorageDevice storage;
        string gameName;
        List<Highscore> highscores = new List<Highscore>();
        List<Highscore> unsaved = new List<Highscore>();
        TransferGlobalHighScoresThread transfer;
        bool reloadPending;

        public HighscoreComponent(Game game, StorageDevice storage, string gameName)
            : base(game)
        {
            this.storage = storage;
            this.gameName = gameName;
            Global = this;
        }

        public void SetStorage(StorageDevice device)
        {
            storage = device;
            if (reloadPending && storage != null) ReloadData();
        }

        /// <summary>
        /// Starts reading the table from the chosen device, or from the next one SetStorage hands
        /// on when none is set yet; Update replaces the table when done.
        /// </summary>
        public void ReloadData()
        {
            reloadPending = storage == null;
            if (reloadPending) return;
            transfer = new TransferGlobalHighScoresThread(storage);
            transfer.UserScores = new Dictionary<string, List<Highscore>>();
            transfer.StartLoad();
        }

        public override void Update(GameTime gameTime)
        {
            if (transfer == null || transfer.ThreadComplete == ThreadStateComplete.Running) return;

            if (transfer.Loading && transfer.ThreadComplete == ThreadStateComplete.Complete)
            {
                highscores = transfer.UserScores.Values.SelectMany(scores => scores)
                    .Concat(unsaved).OrderByDescending(score => score.Score).ToList();
            }
            transfer = null;
            if (unsaved.Count > 0) Save();

            if (HighscoresChanged != null)
                HighscoresChanged(this, highscores.Count > 0 ? highscores[0] : null);
        }

        /// <summary>
        /// Adds the signed-in gamer's score after any equal ones and saves the table.
        /// </summary>
        public Highscore SetNewScore(PlayerIndex playerIndex, int score,
            GameDifficulty difficulty, int wave)
        {
            Highscore highscore = new Highscore();
            highscore.Gamer = Gamer.SignedInGamers[playerIndex].Gamertag;
            highscore.Score = score;
            highscore.Wave = wave;
            highscore.Difficulty = difficulty;

            int index = highscores.FindIndex(other => other.Score < score);
            highscores.Insert(index < 0 ? highscores.Count : index, highscore);
            unsaved.Add(highscore);
            if (transfer == null) Save();
            return highscore;
        }

        void Save()
        {
            if (storage == null) return;
            transfer = new TransferGlobalHighScoresThread(storage);
            transfer.AggregateHighScores = new List<Highscore>(highscores);
            unsaved.Clear();
            transfer.StartSave();
        }

        /// <summary>
        /// Fills the buffer with the best scores first, and null after the last one.
        /// </summary>
        public void GetHighscores(Highscore[] buffer)
        {
            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = i < highscores.Count ? highscores[i] : null;
        }

        /// <summary>
        /// The rank of a score among the table's scores of its difficulty, as the Global page
        /// numbers them from 0; -1 when it is not in the table.
        /// </summary>
        public int GetGlobalScoreIndex(Highscore score)
        {
            if (score == null) return -1;
            int index = 0;
            foreach (Highscore other in highscores)
            {
                if (other == score) return index;
                if (other.Difficulty == score.Difficulty) index++;
            }
            return -1;
        }
    }
}
