/// <summary>
/// One frame of menu input, passed from MenuManager to the active page and its items.
/// </summary>
public class MenuInput
{
    public bool up;
    public bool down;
    public bool left;
    public bool right;
    public bool trigger;
}
