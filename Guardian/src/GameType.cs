/*
 * Normal is the only member and also the default value 0.
 */
namespace Guardian
{
    public enum GameType
    {
        Normal,
    }
}
