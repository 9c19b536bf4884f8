/*
 * Explicit values 0 to 4 fix the numbering, with Error as 4.
 */
namespace Guardian
{
    public enum SavingState
    {
        None = 0,
        Save = 1,
        Saving = 2,
        Saved = 3,
        Error = 4,
    }

}
