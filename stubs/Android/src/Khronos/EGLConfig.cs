// A plain stand-in of the Android API (no Android runs here): the EGL surface configuration.
namespace Javax.Microedition.Khronos.Egl
{
    public class EGLConfig : Java.Lang.Object
    {
    }
}
