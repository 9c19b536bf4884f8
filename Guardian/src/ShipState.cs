/*
 * Two behaviour modes, with Attack as the default value 0.
 */
namespace Guardian
{
    public enum ShipState
    {
        Attack,
        Evade,
    }
}
