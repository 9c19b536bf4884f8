/*
 * Explicit values 0 to 4 fix the numbering, with Error as 4.
 */
namespace Guardian
{
    public enum LoadingState
    {
        None = 0,
        Load = 1,
        Loading = 2,
        Loaded = 3,
        Error = 4,
    }
}
