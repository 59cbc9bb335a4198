/*
 * Slot whose win-line configuration file name is supplied by the caller instead of being fixed in
 * the class.
 */
namespace Plugin.VideoSlot
{
    using Evtero.Content;
    using Slots.Common;

    public class SlotCustomLines : Slot
    {
        #region Constructors

        public SlotCustomLines(SlotsGame game, IContentManager commonContentManager, string linesConfigFileName)
            : base(game, commonContentManager)
        {
            m_linesConfigFileName = linesConfigFileName;
        }
        #endregion Constructors

        #region Methods
        protected override string GetLinesConfigFileName()
        {
            // Returns the name given to the constructor, unchanged, whenever the base asks for it.
            return m_linesConfigFileName;
        }
        #endregion Methods
        #region Data members
        private readonly string m_linesConfigFileName;
        #endregion Data members
    }
}
