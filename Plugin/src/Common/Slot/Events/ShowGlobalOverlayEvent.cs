/*
 * Event carrying an overlay in a public IDisposable field; the event itself neither creates nor
 * disposes it.
 */
using System;

namespace Plugin.Common.Slot.Events
{
    public class ShowGlobalOverlayEvent
    {
        public IDisposable Overlay;
    }
}
