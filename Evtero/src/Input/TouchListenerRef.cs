/*
 * Reference-counts one listener's membership in a group. The first Retain adds it to the group's
 * list, and the Release that brings the count back to zero removes it.
 */
namespace Evtero.Input
{
    public class TouchListenerRef<T> where T : ITouchListener
    {
        private int reference;
        private T listener;
        private TouchListenerGroup group;

        public TouchListenerRef(TouchListenerGroup group, T listener)
        {
            this.listener = listener;
            this.group = group;
        }

        public T Listener
        {
            get
            {
                return listener;
            }
        }

        public void Retain()
        {
            // Later retains only raise the count, so repeated retains do not add the listener
            // again.
            if (reference == 0)
                group.TouchListeners.Add(listener);

            reference++;
        }

        public void Release()
        {
            reference--;

            if (reference == 0)
                group.TouchListeners.Remove(listener);
        }
    }
}
