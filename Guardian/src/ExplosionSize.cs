/*
 * Same four sizes as CraterSize, with None added last so that Small stays 0.
 */
namespace Guardian
{
    public enum ExplosionSize
    {
        Small,
        Normal,
        Large,
        Nuclear,
        None,
    }
}
