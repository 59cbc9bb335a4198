/*
 * Exposes a single read-only Evtero Size for an image.
 */
using Evtero;

namespace BrivaRix.Common.Screens.Popups
{
    public interface IWebImageInfoProvider
    {
        Size ImageSize { get; }
    }
}
