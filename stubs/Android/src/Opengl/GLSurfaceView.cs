// A plain stand-in of the Android API (no Android runs here): a view drawn by a GL renderer. There
// is no GPU and no GL thread here: RequestRender runs one frame of the renderer on the calling
// thread (the host's), first creating the surface when it has none (at the first frame and after
// a pause, as Android recreates the GL context).
using Android.Content;
using Android.Views;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;

namespace Android.Opengl
{
    public class GLSurfaceView : View
    {
        public const int RendermodeWhenDirty = 0;
        public const int RendermodeContinuously = 1;

        private static readonly IGL10 NoGl = new Gl();
        private IRenderer _renderer;
        private bool _paused;
        private bool _hasSurface;

        public GLSurfaceView(Context context) : base(context)
        {
            Layout(0, 0, 1136, 640);
        }

        public int RenderMode { get; set; }

        public void SetRenderer(IRenderer renderer)
        {
            _renderer = renderer;
        }

        public void RequestRender()
        {
            if (_renderer == null || _paused)
            {
                return;
            }
            if (!_hasSurface)
            {
                _hasSurface = true;
                _renderer.OnSurfaceCreated(NoGl, new EGLConfig());
                _renderer.OnSurfaceChanged(NoGl, Width, Height);
            }
            _renderer.OnDrawFrame(NoGl);
        }

        public void OnPause()
        {
            _paused = true;
            _hasSurface = false;
        }

        public void OnResume()
        {
            _paused = false;
        }

        public interface IRenderer
        {
            void OnSurfaceCreated(IGL10 gl, EGLConfig config);

            void OnSurfaceChanged(IGL10 gl, int width, int height);

            void OnDrawFrame(IGL10 gl);
        }

        private class Gl : IGL10
        {
        }
    }
}
