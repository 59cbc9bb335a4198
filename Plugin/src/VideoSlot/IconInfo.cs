/*
 * Records which icon sits at which reel and row, plus an ordinal number; ToString shows the id and
 * the (reel;row) pair only.
 */
namespace Plugin.VideoSlot
{
    public struct IconInfo
    {
        #region Fields

        public int IconId;

        public int ReelId;

        public int RowId;
        
        public int OrdinalNumber;
        #endregion Fields

        #region Public Methods and Operators

        public override string ToString()
        {
            return string.Format("Id: {0}, coord: ({1};{2})", IconId, ReelId, RowId);
        }
        #endregion
    }
}
