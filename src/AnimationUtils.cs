/// <summary>
/// Empty class with no members, so it carries no behaviour.
/// </summary>
public class AnimationUtils
{
}
