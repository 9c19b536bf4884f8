/*
 * Playback states with explicit values 0 to 3, Playing being 0.
 */
namespace Guardian
{
    public enum MusicState
    {
        Playing = 0,
        Paused = 1,
        Resumed = 2,
        Stopped = 3,
    }

}
