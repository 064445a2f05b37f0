// Temporary placeholders of types owned by other parts; removed at merge.
namespace AK.Wwise
{
    public class Switch { }
}
