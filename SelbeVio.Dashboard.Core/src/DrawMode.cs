/*
 * Defines three byte-sized drawing modes: absolute, windowed and shape, numbered zero to two.
 */
namespace SelbeVio.Dashboard.Core
{
    public enum DrawMode : byte
    {
        Absolute = 0x00,
        Windowed = 0x01,
        Shape = 0x02
    }
}
