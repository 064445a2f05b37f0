/*
 * Contract for objects that accept a charge from an IBluePowerSource.
 */
namespace brivatia
{
    public interface IBluePowerTarget
    {
        void Charge(IBluePowerSource source);
    }
}
