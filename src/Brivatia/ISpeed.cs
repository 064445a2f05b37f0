/*
 * Contract exposing a readable and writable float Speed property.
 */
namespace brivatia
{
    public interface ISpeed
    {
        float Speed { get; set; }
    }
}
