/*
 * Footer component that builds the Slot78 multiplier footer. CreateFooter loads the multiplier
 * sounds and the free-spins panel, Load adds the panel to the scene, Initialize hands the game
 * state machine to the footer, and Dispose releases the footer before the base.
 */
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot;
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot78FooterWithMultiplierComponent : FooterWithGameStateMachine
    {
        private const int DEFAULT_SOUNDS_COUNT = 4;

        private SceneObject _freespinsPanel;

        protected override SpinStopFooter CreateFooter(LoadContext context, SceneObject standardFooterScene)
        {
            var sceneResource = context.ContentManager.Load<SceneResource>("slot/sounds.object");
            var folder = context.SceneBuilder.BuildSceneObject<SceneObject>(context.SlotParams.ResourceConvention.RootSceneObjectName, sceneResource);
            context.Scene.AddChild(folder);
            var sounds = new List<BaseSoundSceneObject>();
            // Looks up multiplier_0 to multiplier_3 and keeps the first component of each found
            // object as a sound; missing objects are skipped, so the list can be shorter than
            // four.
            for (int i = 0; i < DEFAULT_SOUNDS_COUNT; i++)
            {
                var multiplier = folder.FindById<SceneObject>(FastString.Make(string.Format("multiplier_{0}", i)));
                if (multiplier != null)
                {
                    sounds.Add(multiplier.Components.All[0] as BaseSoundSceneObject);
                }
            }

            var soundComponent = new MultiplierSoundComponent(sounds);

            sceneResource = context.ContentManager.Load<SceneResource>(context.SlotParams.ResourceConvention.FreespinsPanelSceneName);
            // Built here but added to the scene in Load, after base.Load.
            _freespinsPanel = context.SceneBuilder.BuildSceneObject<SceneObject>(context.SlotParams.ResourceConvention.RootSceneObjectName, sceneResource);


            return new Slot78FooterWithMultiplier(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled,
                IsMaxBetMode, _freespinsPanel, soundComponent, context.EventAggregator);
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            // _freespinsPanel is assigned in CreateFooter alone, so that method must have run by
            // this point.
            _freespinsPanel.DrawOrder = 2;
            context.Scene.AddChild(_freespinsPanel);
        }

        public override void Initialize()
        {
            // Passes the state machine only after base initialization; the cast assumes _footer
            // came from CreateFooter and throws otherwise.
            base.Initialize();
            ((Slot78FooterWithMultiplier)_footer).Initialize(_gameStateMachine);
        }

        public override void Dispose()
        {
            _footer.Dispose();
            base.Dispose();
        }
    }
}
