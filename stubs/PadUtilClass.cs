// Stand-in for the pad utilities object (SignoUtilities). The forms only create it, so it holds
// nothing.
namespace SignoUtilities
{
    public class PadUtilClass
    {
    }
}
