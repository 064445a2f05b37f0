/// <summary>
/// SpawnableItem subclass that adds no members of its own.
/// </summary>
public class AssetManagementComponent : SpawnableItem
{
};
