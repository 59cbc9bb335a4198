/*
 * Jackpot popup that shows a doubloon count and a total win, with a share checkbox. Construction
 * sets up the scene, finds the widgets and wires the base TaskCompletionSource. A back click
 * completes it with the checkbox state, and cancellation completes it with false; TrySetResult
 * keeps whichever comes first. Init fills the texts after construction.
 */
using System.Threading;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using Plugin.Common.Slot.Components.PopupsComponents;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot101.Jackpot
{
    internal class MobyDickJackpotPopup : BaseSlotPopup
    {
        private readonly ISocialService _socialService;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private CheckBox _shareCheckBox;
        private TextSceneObject _totalWinTxt;
        private TextSceneObject _doubloonsTxt;
        private Button _button;
        private const string SCENE_PATH = "slot/popups/doubloon_jackpot/scene.object";

        public MobyDickJackpotPopup(IContentManager contentManager, SceneBuilder builder, ISocialService socialService, CancellationTokenSource cancellationTokenSource) : 
            base(contentManager, builder, "slot/popups/doubloon_jackpot/scene.object")
        {
            _socialService = socialService;
            _cancellationTokenSource = cancellationTokenSource;
            Initiliaze();
        }

        private void Initiliaze()
        {
            RootSceneObject.Initialize();
            _doubloonsTxt = RootSceneObject.BFSearch<TextSceneObject>("doubloon_count");
            _totalWinTxt = RootSceneObject.BFSearch<TextSceneObject>("totalWin_text");
            _shareCheckBox = RootSceneObject.BFSearch<CheckBox>("share_checkbox");
            _button = RootSceneObject.BFSearch<Button>("back_button");
            // A result of true means the share checkbox was down when back was clicked.
            _button.Clicked += () => TaskCompletionSource.TrySetResult(_shareCheckBox.Down);
            // The checkbox starts in the service's sharing-enabled state and is visible only while
            // sharing is active.
            _shareCheckBox.Down = _socialService.IsSharingEnabled();
            Utils.SetVisibility(_shareCheckBox, _socialService.IsSharingActive);
            // A token that is already cancelled runs this callback at once, during construction.
            _cancellationTokenSource.Token.Register(() =>
            {
                if (TaskCompletionSource != null)
                {
                    TaskCompletionSource.TrySetResult(false);
                }
            });
            Utils.CenterSceneFullPosition(RootSceneObject);
        }

        public void Init(int doubloonCount, long totalWin)
        {
            _doubloonsTxt.Text = doubloonCount.ToString();
            _totalWinTxt.Text = totalWin.ToCommaSeparatedString();
        }
    }
}
