// Stand-in for XNA Framework 3.1: the XACT audio engine, its wave and sound banks, and its categories, on a sound device that plays nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public class AudioEngine
    {
        private readonly Dictionary<string, AudioCategory> categories =
            new Dictionary<string, AudioCategory>(StringComparer.Ordinal);

        /// <summary>Opens the engine for the XACT settings file; the file is not read.</summary>
        public AudioEngine(string settingsFile)
        {
            if (settingsFile == null)
                throw new ArgumentNullException("settingsFile");
        }

        /// <summary>The category of that name, the same object each time.</summary>
        public AudioCategory GetCategory(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            AudioCategory category;
            lock (categories)
            {
                if (!categories.TryGetValue(name, out category))
                {
                    category = new AudioCategory(new AudioCategory.State());
                    categories.Add(name, category);
                }
            }
            return category;
        }

        /// <summary>The per-frame tick; there is no sound to mix.</summary>
        public void Update()
        {
        }
    }

    public class WaveBank
    {
        /// <summary>Loads the wave bank's file; the file is not read, the waves are silent.</summary>
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
            if (audioEngine == null)
                throw new ArgumentNullException("audioEngine");
            if (nonStreamingWaveBankFilename == null)
                throw new ArgumentNullException("nonStreamingWaveBankFilename");
        }
    }

    public class SoundBank
    {
        /// <summary>Loads the sound bank's file; the file is not read, so every cue name plays silence.</summary>
        public SoundBank(AudioEngine audioEngine, string filename)
        {
            if (audioEngine == null)
                throw new ArgumentNullException("audioEngine");
            if (filename == null)
                throw new ArgumentNullException("filename");
        }

        /// <summary>A new, prepared cue of that name.</summary>
        public Cue GetCue(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            return new Cue();
        }

        /// <summary>Plays a cue of that name that nothing can reach afterwards.</summary>
        public void PlayCue(string name)
        {
            GetCue(name).Play();
        }
    }

    /// <summary>A named group of sounds whose volume and pausing the game sets; it keeps what was set.</summary>
    public struct AudioCategory
    {
        private readonly State state;

        internal AudioCategory(State state)
        {
            this.state = state;
        }

        public void SetVolume(float volume)
        {
            if (volume < 0f)
                throw new ArgumentOutOfRangeException("volume");
            state.Volume = volume;
        }

        public void Pause()
        {
            state.Paused = true;
        }

        public void Resume()
        {
            state.Paused = false;
        }

        public void Stop(AudioStopOptions options)
        {
            state.Paused = false;
        }

        /// <summary>What the copies of one category share.</summary>
        internal sealed class State
        {
            internal State()
            {
                Volume = 1f;
            }

            internal float Volume;
            internal bool Paused;
        }
    }

    public enum AudioStopOptions
    {
        AsAuthored,
        Immediate,
    }
}
