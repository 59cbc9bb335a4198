using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using Plugin.Common.Slot.Components.PopupsComponents;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot97
{
    /// <summary>
    /// The end screen of the progress bonus: the multiplier won, the pool it multiplied and the
    /// progressive prize; its task completes when the back button is tapped.
    /// </summary>
    internal class ProgressBonusWinPopup : BaseSlotPopup
    {
        private const string SCENE_PATH = "slot/popups/progressbar/win/scene.object";
        private const string MULTIPLIER_TEXT = "multiplier_text";
        private const string WIN_TEXT = "win_text";
        private const string TOTAL_WIN_TEXT = "totalwin_text";
        private const string BACK_BUTTON = "back_button";

        public ProgressBonusWinPopup(IContentManager contentManager, SceneBuilder builder)
            : base(contentManager, builder, SCENE_PATH)
        {
            RootSceneObject.Initialize();
            RootSceneObject.BFSearch<Button>(BACK_BUTTON).Clicked += () => TaskCompletionSource.TrySetResult(true);
        }

        /// <summary>
        /// The progressive prize is the total the bonus pays, as the server counts it.
        /// </summary>
        public ProgressBonusWinPopup WithParams(double multiplier, double progressivePrize, double winAmount)
        {
            SetText(MULTIPLIER_TEXT, "x" + multiplier.ToCommaSeparatedString());
            SetText(WIN_TEXT, winAmount.ToCommaSeparatedString());
            SetText(TOTAL_WIN_TEXT, progressivePrize.ToCommaSeparatedString());
            return this;
        }

        private void SetText(string id, string text)
        {
            var textObject = RootSceneObject.BFSearch<TextSceneObject>(new FastString(id));
            if (textObject != null)
            {
                textObject.Text = text;
            }
        }
    }
}
