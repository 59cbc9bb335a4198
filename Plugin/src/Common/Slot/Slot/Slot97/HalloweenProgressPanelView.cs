/*
 * Binds the Halloween panel's named scene objects after base initialization and exposes show, lock
 * and hide as panel state-machine events. It also builds the action returned for a reel entity:
 * play the empty icon's sound if it has one, redraw the entity as the empty icon, start its
 * animation, then wait as long as that icon's animation lasts.
 */
using System.Linq;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.Components.ProgressPanel;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenProgressPanelView : ProgressPanelView
    {
        private readonly int _emptyIcon;
        public HalloweenProgressPanelView(IEventAggregator eventAggregator, int emptyIcon) : base(eventAggregator)
        {
            _emptyIcon = emptyIcon;
        }

        public override void Initialize(SceneObject scene, GameEnvironment gameEnvironment)
        {
            base.Initialize(scene, gameEnvironment);

            Prize = Panel.FindById<SceneObject>("castle");
            Indicator = Panel.FindById<SceneObject>("witch");

            ValueIcon = Panel.FindById<SceneObject>("totalwin_pumpkin");
            CoinsIcon = Panel.FindById<SceneObject>("totalwin_coin");

            ValueTxt = Panel.FindById<TextSceneObject>("points_txt");
            CoinsTxt = Panel.FindById<TextSceneObject>("totalwin_txt");

            // Particles are collected from the whole scene, not only from the panel.
            ProgressBalls = scene.FindAllById<SceneObject>("progressive_particles").ToArray();
        }

        public void Show()
        {
            Panel.PostStateMachineEvent("show");
        }

        public void Lock()
        {
            Panel.PostStateMachineEvent("lock");
        }

        public void Hide()
        {
            Panel.PostStateMachineEvent("hide");
        }

        protected override AbstractIntervalAction GetIconAction(Entity entity)
        {
            var icon = GameEnvironment.IconModel.Icon(_emptyIcon, true);
            var sound = GameEnvironment.IconModel.GetIconSound(_emptyIcon);
            var duration = (int)icon.Actions[string.Empty].Duration;
            // The sound, the animation duration and the component index are read once, when the
            // action is built, not when it runs.
            var drawableIndex = GameEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            // The steps run in order, and the final wait lasts for the duration read above, so the
            // sequence finishes no earlier than the animation.
            return new SequenceAction(
                                new FuncAction(() =>
                                {
                                    if (sound != null)
                                        sound.Play();
                                }),
                                new FuncAction(()=>
                                {
                                    // The drawable is swapped before the animation starts, so the
                                    // animation plays on the empty icon.
                                    entity.Set(drawableIndex, _emptyIcon);
                                }),
                                new FuncAction(() =>
                                {
                                    GameEnvironment.ReelEngine.StartAnimation(entity, string.Empty);
                                }),
                                new EmptyAction().WithDuration(duration)
                                );
        }
    }
}
