/*
 * Result of stack detection: grid position, size and icon id of the stack, plus two icon lists, of
 * which Slot42 uses AdditionalIcons for the reel icons it hides and overlays.
 */
namespace Plugin.VideoSlot
{
    using System.Collections.Generic;
    using Evtero;
    using Slots.Common;
    using Slots.Common.Plugin.Model;

    public class SuperStackDescription
    {
        #region Constructors

        public SuperStackDescription()
        {
            AdditionalIcons = new List<IconInfo>();
            StackIcons = new List<IconInfo>();
        }
        #endregion Constructors

        #region Properties
        public Point Position { get; set; }

        public Size Size { get; set; }

        public int IconId { get; set; }

        public List<IconInfo> AdditionalIcons { get; private set; }

        public List<IconInfo> StackIcons { get; private set; }

        public bool IsValid
        {
            // Valid whenever Size differs from Size.Empty; callers check this before using the
            // other values.
            get { return !Size.Equals(Size.Empty); }
        }
        #endregion Properties
    }
}
