namespace Plugin.Common.Slot.Events
{
    /// <summary>
    /// Messages top panel
    /// </summary>
    public class TopPanelEvents
    {
        /// <summary>
        /// Need set visibility state for top panel
        /// All animations which use it for display must handle this message
        /// </summary>
        public class TopPanelVisible
        {

            /// <summary>
            /// True shows the top panel and false hides it.
            /// </summary>
            public bool IsVisible;

            public TopPanelVisible(bool v)
            {
                IsVisible = v;
            }            
        }        
    }
}
