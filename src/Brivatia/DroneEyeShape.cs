/*
 * Three eye shapes; Diamond is the default, with value zero.
 */
namespace Brivatia
{
    public enum DroneEyeShape
    {
        Diamond,
        Square,
        Triangle
    }
}
