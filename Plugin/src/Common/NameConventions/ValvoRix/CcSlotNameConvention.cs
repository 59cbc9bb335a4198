/*
 * Object and state names for one skin's slot screen background, the anticipation containers and
 * the lines label.
 */
namespace Plugin.Common.NameConventions.ValvoRix
{
    public class CcSlotNameConvention : ISlotNameConvention
    {
        public string BgObject { get { return "fs_bg"; } }

        public string BgFsShowState { get { return "show"; } }

        /// <summary>
        /// Shares its value with BgDefaultState, so hiding free spins shows the default background
        /// state.
        /// </summary>
        public string BgFsHideState { get { return "default"; } }

        public string BgGiftEnabled { get { return "gift_sound"; } }

        public string BgGiftDisabled { get { return "without_sound"; } }

        public string BgDefaultState { get { return "default"; } }

        /// <summary>
        /// A format template with two placeholders; the video variant below adds a "_video" suffix.
        /// </summary>
        public string BgAnticipationContainer { get { return "reel_{0}_anticipation_{1}"; } }
        
        public string VideoAnticipationContainer { get { return "reel_{0}_anticipation_{1}_video"; } }

        public string LinesLabel { get { return "lines_"; } }
    }
}
