/*
 * Wraps one instance of a stacked animation component type and passes load, initialize, unload and
 * dispose through to it. As a runner, it trims the current spin result's super stack list so that
 * only its first entry is left for whatever reads it later.
 */
using Plugin.Common.Slot.Components.Stack;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot66
{
    class SingleStackedAnimComponent<T> : Plugin.Common.Slot.Components.SlotComponent, Plugin.Common.Slot.Components.IRunnerComponent where T : StackedAnimationComponent, new()
    {
        /// <summary>
        /// The wrapped component is created once with the component itself and stored under the
        /// base stacked animation type.
        /// </summary>
        private StackedAnimationComponent _stackedAnimComponent = new T();
        private LoadContext _loadContext;
        public override void Load(Slot.LoadContext context)
        {
            // The context is kept because Run reads the response from it and has no parameters of
            // its own for this.
            _loadContext = context;
            _stackedAnimComponent.Load(context);
        }

        public override void Initialize()
        {
            _stackedAnimComponent.Initialize();
        }

        public override void Unload(Slot.LoadContext context)
        {
            _stackedAnimComponent.Unload(context);
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // Each link from the saved context down to the super stack list is checked, so a
            // missing context, response or spin result makes the run do nothing. The awaiter is
            // never touched.
            if(_loadContext != null && _loadContext.ResponseWrapper != null &&
                _loadContext.ResponseWrapper.SpinResult != null &&
                _loadContext.ResponseWrapper.SpinResult.superStacks != null)
            {
                var superStacks = _loadContext.ResponseWrapper.SpinResult.superStacks;
                if(superStacks.Count > 1)
                {
                    // Only index 0 survives: with 3 stacks this is RemoveRange(1, 2), which leaves
                    // one.
                    superStacks.RemoveRange(1, superStacks.Count - 1);
                }
            }
        }

        public override void Dispose()
        {
            _stackedAnimComponent.Dispose();
            base.Dispose();
        }
    }
}
