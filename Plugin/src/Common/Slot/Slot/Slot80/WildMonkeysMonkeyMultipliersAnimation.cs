/*
 * Plays the random multiplier feature: a video, then a multiplier badge shown beside the footer's
 * total win while that win counts up from its pre-multiplier value. Initialize must run once
 * before StartAnimation, because it finds the badge and its text and moves the badge to the top of
 * the game scene. StartAnimation sets the text and position, then runs the hold-spin-button
 * action, the video and the badge timeline in parallel. It completes when all three finish.
 */
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Entities;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysMonkeyMultipliersAnimation : WildMonkeysAnimationBase
    {
        private const int SHOW_MULTIPLIER_DELAY = 4250;
        private const int INCREMENTING_DIGIT_ACTION_DURATION = 500;

        private const string FEATURE_SCENE_PATH = "slot/features/multiplier.object";
        private const string FEATURE_VIDEO_ID = "gorila_multiplier_video";

        private const string DEFAULT_STATE = "default";
        private const string SHOW_STATE = "show";

        private readonly WildMonkeysFooter _footer;
        private SceneObject _multiplier;
        private TextSceneObject _multiplierText;

        public WildMonkeysMonkeyMultipliersAnimation(LoadContext context, Plugin.Common.Slot.Footer.SpinStopFooter footer)
            : base(context)
        {
            // The cast throws unless the footer passed in is a WildMonkeysFooter.
            _footer = (WildMonkeysFooter)footer;
        }

        public void Initialize()
        {
            _multiplier = _gameScene.BFSearch<SceneObject>(new FastString("multiplier"));
            _multiplierText = _gameScene.BFSearch<TextSceneObject>(new FastString("multiplier_txt"));

            // Reparenting to the game scene root with the largest draw order lets the badge draw
            // over the other children of that scene.
            _multiplier.SceneParent.RemoveChild(_multiplier);
            _multiplier.BlendState = _multiplier.RenderSupport.BlendStatesManager.AlphaBlend;
            _gameScene.AddChild(_multiplier);
            _multiplier.DrawOrder = int.MaxValue;
        }

        public Task StartAnimation(SpinResponse response)
        {
            SetMultiplierText(response);
            CorrectMultiplierPosition();

            // The badge timeline waits 4250 ms into the video and enters "show". It then waits as
            // long as that state's enter action, counts the win up over 500 ms, returns to
            // "default" and unloads the video scene. The show duration is read when the action is
            // built, not when it runs.
            return StartActionAsync(_gameScene, 
                new ParallelAction(
                    GetHoldSpinButtonAction(),
                    ShowVideoActions(FEATURE_SCENE_PATH, FEATURE_VIDEO_ID),
                    new SequenceAction(
                        new EmptyAction().WithDuration(SHOW_MULTIPLIER_DELAY),
                        new FuncAction(() => { _multiplier.PostStateMachineEvent(SHOW_STATE); }),
                        new EmptyAction().WithDuration(_multiplier.StateMachine.FindStateById(new FastString(SHOW_STATE)).EnterAction.Duration),
                        GetTotalWinAnimation(response.WinAmount, response.RandomEventMultiplier),
                        new FuncAction(() => { _multiplier.PostStateMachineEvent(DEFAULT_STATE); }),
                        new FuncAction(UnLoadVideoScene))));
        }

        private AbstractIntervalAction GetTotalWinAnimation(long winAmount, long randomEventMultiplier)
        {
            // Counts from winAmount divided by the multiplier up to winAmount. A win of 300 at x3
            // goes from 100 to 300, and 250 at x3 starts at 83 through integer division. The
            // component calls this only for multipliers above 1, so the divisor is at least 2
            // there.
            var winBeforeMultiplierPromo =
                new InterpolateAction<long>().WithParameters(
                    INCREMENTING_DIGIT_ACTION_DURATION, 
                    winAmount / randomEventMultiplier, 
                    winAmount,
                    (x1, x2, amount) => (long)MathHelper.LinearInterpolation(x1, x2, amount));

            // Each interpolated value is written to the footer's win display, so the footer ends
            // on winAmount.
            winBeforeMultiplierPromo.ValueChange += (v => { _footer.SetWin(v, 0); });

            return winBeforeMultiplierPromo;
        }

        private void SetMultiplierText(SpinResponse response)
        {
            _multiplierText.Text = string.Format("x{0}", response.RandomEventMultiplier);
        }

        private void CorrectMultiplierPosition()
        {
            // Places the badge at the total win's world position, shifted right by 70% of its
            // width; for example, a width of 200 shifts it 140 units.
            _multiplier.Model.Position = _footer.TotalWin.Model.WorldPosition + new Vector2D(_footer.TotalWin.Model.Size.Width * .7f, 0);
        }
    }
}
