/*
 * Binds named scene children to the base view's properties right after base initialization.
 * Progress balls are searched across the whole scene, not only the panel. SetActive posts "show"
 * to the panel and "default" to the prize when enabled, and "lock" to both when disabled.
 */
using System.Linq;
using BrivaRix.Common.Utils;
using Evtero.Scene;
using Plugin.Common.Slot.Components.ProgressPanel;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot110.ProgressPanel
{
    internal class ElvisProgressPanelView : ProgressPanelView
    {
        public ElvisProgressPanelView(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }

        public override void Initialize(SceneObject scene, ReelsEngine.BaseGame.GameEnvironment gameEnvironment)
        {
            base.Initialize(scene, gameEnvironment);
            Prize = Panel.FindById<SceneObject>("elvis");
            Indicator = Panel.FindById<SceneObject>("slider");
            ValueIcon = Panel.FindById<SceneObject>("totalwin_star");
            CoinsIcon = Panel.FindById<SceneObject>("totalwin_coin");
            ValueTxt = Panel.FindById<TextSceneObject>("points_txt");
            CoinsTxt = Panel.FindById<TextSceneObject>("totalwin_txt");
            ProgressBalls = scene.FindAllById<SceneObject>("progressive_particles").ToArray();
        }

        public override void SetActive(bool isEnable)
        {
            if (isEnable)
            {
                Panel.PostStateMachineEvent("show");
                Prize.PostStateMachineEvent("default");
            }
            else
            {
                Panel.PostStateMachineEvent("lock");
                Prize.PostStateMachineEvent("lock");
            }
        }
    }
}
