/*
 * Event source for pointer input. Platform code calls OnDown, OnMove, OnUp and OnWheel, and each
 * raises its matching event only while IsEnabled is true and there is a subscriber. Move and Up
 * carry the press touch plus the current one, which is the shape TouchListenerGroup subscribes
 * with. Dispose and the finalizer only mark the panel disposed; they neither clear subscribers nor
 * stop events.
 */
using System;
namespace Evtero.Input
{
    //
    // Summary:
    //     Defines an interface to a device capable of taking touch values.
    public class TouchPanel : IDisposable
    {
        private Boolean is_disposed;
        
        public event Action<Touch> Down;
        public event Action<Touch, Touch> Move;
        public event Action<Touch, Touch> Up;
        public event Action<int> Wheel;
        
        public TouchPanel()
        {
            // The panel starts enabled. Setting IsEnabled to false drops every event rather than
            // queueing it.
            IsEnabled = true;
        }
        
        //
        // Summary:
        //     Gets or sets whether the touch panel should be active.
        public Boolean IsEnabled { get; set; }
        //
        // Summary:
        //     Gets whether the touch panel has been disposed.
        public Boolean IsDisposed { get { return is_disposed; } }

        public void OnDown(Touch t)
        {
            RaiseEvent(Down, t);
        }

        public void OnMove(Touch t1, Touch t2)
        {
            RaiseEvent(Move, t1, t2);
        }

        public void OnUp(Touch t1, Touch t2)
        {
            RaiseEvent(Up, t1, t2);
        }

        public void OnWheel(int delta)
        {
            RaiseEvent(Wheel, delta);
        }

        private void RaiseEvent(Action<int> handler, int delta)
        {
            if (IsEnabled && handler != null)
            {
                handler(delta);
            }
        }

        private void RaiseEvent(Action<Touch> handler, Touch touch)
        {
            if (IsEnabled && handler != null)
            {
                handler(touch);
            }
        }

        private void RaiseEvent(Action<Touch, Touch> handler, Touch touch1, Touch touch2)
        {
            if (IsEnabled && handler != null)
            {
                handler(touch1, touch2);
            }
        }
        
        ~TouchPanel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Disposal has already run, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            is_disposed = true;
        }
    }
}
