/*
 * One entry of the shared high-score table. Encode writes it as one text line, score, wave and
 * difficulty first and the gamer last, so that a gamertag holding the separator still reads back.
 */
using System;
using System.Globalization;
using Guardian;

namespace Highscores
{
    public class Highscore
    {
        public string Gamer;
        public int Score;
        public int Wave;
        public GameDifficulty Difficulty;

        public string Encode()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}|{3}",
                Score, Wave, Difficulty, Gamer);
        }

        /// <summary>
        /// Reads a line written by Encode; answers false, and changes nothing, for any other line.
        /// </summary>
        public bool Decode(string line)
        {
            string[] parts = line.Split(new char[] { '|' }, 4);
            int score, wave;
            GameDifficulty difficulty;
            if (parts.Length != 4 || parts[3] == "" ||
                !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out score) ||
                !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out wave) ||
                !Enum.TryParse(parts[2], out difficulty) ||
                !Enum.IsDefined(typeof(GameDifficulty), difficulty))
            {
                return false;
            }

            Score = score;
            Wave = wave;
            Difficulty = difficulty;
            Gamer = parts[3];
            return true;
        }
    }
}
