/*
 * High-score records stored as XML attributes, ordered so that sorting a list puts the highest
 * scores first.
 */
using System;
using System.Xml.Serialization;

namespace Guardian
{
    [Serializable]
    public class HighScore : IComparable<HighScore>
    {
        [XmlAttribute]
        public string PlayerName;
        [XmlAttribute]
        public int Score;
        [XmlAttribute]
        public int Wave;
        [XmlAttribute]
        public GameType Type;
        [XmlAttribute]
        public GameMode Mode;
    
        /// <summary>
        /// Reverses the usual order: scores 500 and 300 give -1, so 500 sorts first; equal scores
        /// give 0 whatever their Wave, and a null other throws.
        /// </summary>
        public int CompareTo(HighScore other)
        {
            if (Score < other.Score)
            {
                return 1;
            }
            else if (Score > other.Score)
            {
                return -1;
            }
            return 0;      
        }
    }
}
