// Stand-in for XNA Framework 3.1: Cue, one XACT cue that plays silently and keeps its playing, paused, stopped and disposed state as XACT does.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public sealed class Cue : IDisposable
    {
        private readonly object sync = new object();
        private bool played;
        private bool playing;
        private bool paused;
        private bool disposed;

        internal Cue()
        {
        }

        /// <summary>Started and not stopped, paused or not: a silent cue never reaches its end.</summary>
        public bool IsPlaying
        {
            get { lock (sync) return playing; }
        }

        public bool IsPaused
        {
            get { lock (sync) return paused; }
        }

        public bool IsDisposed
        {
            get { lock (sync) return disposed; }
        }

        /// <summary>Starts the cue; a cue plays once, so playing it again throws.</summary>
        public void Play()
        {
            lock (sync)
            {
                CheckNotDisposed();
                if (played)
                    throw new InvalidOperationException("The cue has already been played.");
                played = true;
                playing = true;
            }
        }

        public void Pause()
        {
            lock (sync)
            {
                CheckNotDisposed();
                if (playing)
                    paused = true;
            }
        }

        public void Resume()
        {
            lock (sync)
            {
                CheckNotDisposed();
                paused = false;
            }
        }

        /// <summary>Stops the cue; there is no authored tail to wait for, so it stops at once.</summary>
        public void Stop(AudioStopOptions options)
        {
            lock (sync)
            {
                CheckNotDisposed();
                if (played)
                {
                    playing = false;
                    paused = false;
                }
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                playing = false;
                paused = false;
                disposed = true;
            }
        }

        private void CheckNotDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException("Cue");
        }
    }
}
