// Stand-in for the filter module that the installer names in web.config. The real module belongs
// to the filter itself, which is not part of this source; this class only lets the DLL exist.
namespace com.cydalix.filter
{
    public class PINsafeHttpModule
    {
    }
}
