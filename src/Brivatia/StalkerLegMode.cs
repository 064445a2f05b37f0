/*
 * Two leg modes, Distance and Rhythm; Distance is the default, with value zero.
 */
namespace Brivatia
{
    public enum StalkerLegMode
    {
        Distance,
        Rhythm
    }
}
