/*
 * Declares enums for signed jog direction, three speed levels and two I/O types.
 */
namespace AuroraACS
{
    using Aurora.Api;
    using Aurora.View;

    public enum JogDirection
    {
        plus = 1,
        minus = -1
    }

    public enum Speed
    {
        L = 0,
        M,
        H
    }

    public enum eIOType
    {
        Internal = 0,
        BeckHoff
    }
}
