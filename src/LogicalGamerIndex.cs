/*
 * Four values identifying a local player, numbered one through four.
 */
namespace HeightmapCollision
{
    public enum LogicalGamerIndex
    {
        One,
        Two,
        Three,
        Four,
    }
}
