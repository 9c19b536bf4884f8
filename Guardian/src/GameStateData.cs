/*
 * Holds session-wide game data as plain public fields in a serializable form. The fields cover
 * current, previous and scheduled game states, wave progress, score and bonus tallies, timing,
 * difficulty and shield charge. The copy constructor produces an independent snapshot, and
 * GetNextID hands out increasing IDs from NextID.
 */
using System;

namespace Guardian
{
    [Serializable]
    public class GameStateData
    {
        /// <summary>
        /// Last ID handed out; GetNextID increments it before returning, so a state starting at 0
        /// issues 1 first and never issues 0.
        /// </summary>
        public long NextID;
        public GameState State;
        public GameState LastState;
        public GameState ScheduledState;
        public GameDifficulty Difficulty;
        public float ScheduledDelay;
        public float ScheduledElapsed;
        public float AsteroidSpeed;
        public float Population;
        public float PlanetDieTime;
        public float AsteroidSpawnTime;
        public float MissileLaunchAngle;
        public float ShipFireInterval;
        public float ShipMoveSpeed;
        public int Wave;
        public int WaveAsteroids;
        public int AsteroidHits;
        public int PlanetFileNumber;
        public int Score;
        public int PodsRescued;
        public int ShotsFired;
        public int PlanetHits;
        public int WaveScore;
        public int WaveShips;
        public int AsteroidBonus;
        public int PlanetHitBonus;
        public int ShotsBonus;
        public int PodsRescuedBonus;
        public int TotalBonus;
        public bool GameOver;
        public bool WaitForWaveEnd;
        public bool DeathSequenceOver;
        public double TotalGameTime;
        public float ShieldCharge;
        public float ShieldChargeRate;
        public float ShieldChargeMax;

        /// <summary>
        /// Leaves every field at its default of zero or false, ready to be filled field by field.
        /// </summary>
        public GameStateData()
        {
        }

        /// <summary>
        /// Copies every field one by one. Since all fields are value types, the copy shares nothing
        /// with the source. A field added to the class must also be copied here, or copies will
        /// carry its default instead.
        /// </summary>
        public GameStateData(GameStateData state)
        {
            NextID = state.NextID;
            State = state.State;
            LastState = state.LastState;
            ScheduledState = state.ScheduledState;
            ScheduledDelay = state.ScheduledDelay;
            ScheduledElapsed = state.ScheduledElapsed;
            AsteroidSpeed = state.AsteroidSpeed;
            Population = state.Population;
            PlanetDieTime = state.PlanetDieTime;
            AsteroidSpawnTime = state.AsteroidSpawnTime;
            MissileLaunchAngle = state.MissileLaunchAngle;
            ShipFireInterval = state.ShipFireInterval;
            ShipMoveSpeed = state.ShipMoveSpeed;
            AsteroidHits = state.AsteroidHits;
            Wave = state.Wave;
            WaveAsteroids = state.WaveAsteroids;
            Score = state.Score;
            ShotsFired = state.ShotsFired;
            PodsRescued = state.PodsRescued;
            PlanetHits = state.PlanetHits;
            WaveScore = state.WaveScore;
            WaveShips = state.WaveShips;
            AsteroidBonus = state.AsteroidBonus;
            PlanetHitBonus = state.PlanetHitBonus;
            ShotsBonus = state.ShotsBonus;
            PodsRescuedBonus = state.PodsRescuedBonus;
            TotalBonus = state.TotalBonus;
            PlanetFileNumber = state.PlanetFileNumber;
            GameOver = state.GameOver;
            WaitForWaveEnd = state.WaitForWaveEnd;
            DeathSequenceOver = state.DeathSequenceOver;
            TotalGameTime = state.TotalGameTime;
            Difficulty = state.Difficulty;
            ShieldCharge = state.ShieldCharge;
            ShieldChargeRate = state.ShieldChargeRate;
            ShieldChargeMax = state.ShieldChargeMax;
        }

        /// <summary>
        /// Pre-increment: with NextID at 41 this returns 42 and leaves NextID at 42.
        /// </summary>
        public long GetNextID()
        {
            return ++this.NextID;
        }
    }
}
