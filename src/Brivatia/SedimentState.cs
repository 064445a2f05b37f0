/*
 * Four sediment states; Neutral is the default, with value zero.
 */
namespace brivatia
{
    public enum SedimentState
    {
        Neutral,
        Liquid,
        Solid,
        Sculpting
    }
}
