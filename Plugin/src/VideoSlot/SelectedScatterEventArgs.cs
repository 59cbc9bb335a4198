/*
 * Event data holding the index of the scatter the player picked, which is sent in the bonus
 * request.
 */
using System;

namespace Plugin.VideoSlot
{
    public class SelectedScatterEventArgs : EventArgs
    {
        public int Selection { get; private set; }
    
        public SelectedScatterEventArgs(int selection)
        {
            Selection = selection;
        }
    }
}
