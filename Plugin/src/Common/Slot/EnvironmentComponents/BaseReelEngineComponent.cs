/*
 * Creates the environment's ReelEngine from the Game captured in Load plus the icon render
 * objects, icon model, reel config and icon enumerator already on the environment, so it takes
 * whatever earlier components have set there.
 */
using Evtero;
using ReelsEngine;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    class BaseReelEngineComponent : EnvironmentComponent
    {
        protected Game _game;

        public override void Load(Slot.LoadContext context)
        {
            base.Load(context);
            _game = context.Game;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.ReelEngine = new ReelEngine(_game, 
                environment.IconRenderObject, 
                environment.AnimIconRenderObject, 
                environment.IconModel, 
                environment.ReelConfig, 
                environment.IconEnumerator);
        }
    }
}
