/*
 * Four crater sizes, from Small as 0 to Nuclear as 3.
 */
namespace Guardian
{
    public enum CraterSize
    {
        Small,
        Normal,
        Large,
        Nuclear,
    }
}
