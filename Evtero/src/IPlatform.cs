using Evtero.Content;
using Evtero.FileSystem;
using Evtero.Graphics;
using Evtero.Input;

namespace Evtero
{
    /// <summary>
    /// What the engine needs from the device it runs on.
    /// </summary>
    public interface IPlatform
    {
        IGraphicsDevice GraphicsDevice { get; }

        IThreadEnvironment GameThreadEnvironment { get; }

        TouchPanel TouchPanel { get; }

        IFileSystem FileSystem { get; }

        IContentProvidersFactory ContentProviderFactory { get; }

        IWindow Window { get; }
    }
}
