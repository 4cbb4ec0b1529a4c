/*
 * A parameterless callback type with no return value.
 */
namespace HeightmapCollision
{
    public delegate void MenuEvent();
}
