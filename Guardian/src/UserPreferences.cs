/*
 * Player settings, all on by default with standard controls; when MusicEnabled is false,
 * SoundManager forces the music state to Stopped.
 */
using System;

namespace Guardian
{
    [Serializable]
    public class UserPreferences
    {
        public ControllerSet Controls;
        public bool MusicEnabled = true;
        public bool EffectsEnabled = true;
        public bool VibrateEnabled = true;
        public float HudPosition = 1f;

        public UserPreferences()
        {
            Controls = ControllerSet.Standard;
        }
    }
}
