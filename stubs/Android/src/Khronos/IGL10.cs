// A plain stand-in of the Android API (no Android runs here): the GL interface handed to a renderer.
namespace Javax.Microedition.Khronos.Opengles
{
    public interface IGL10
    {
    }
}
