/*
 * Base component that hands the icon enumerator its initial and spined reels. Load stores the
 * response wrapper. ProcessEnvironment then takes the enumerator from the environment and calls
 * PrepareEnumerator, so Load must come first. By default both reel sets come from the start-game
 * response; subclasses override the virtual properties or PrepareEnumerator to use other sources.
 */
using System.Collections.Generic;
using ReelsEngine;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot {
    class IconEnumeratorComponent : EnvironmentComponent {
        protected ResponseWrapper _responseWrapper;
        protected IIconEnumerator _iconEnumerator;

        public override void Load(LoadContext context) {
            _responseWrapper = context.ResponseWrapper;
        }

        public override void ProcessEnvironment(MachineEnvironment environment) {
            _iconEnumerator = environment.IconEnumerator;
            PrepareEnumerator();
        }

        protected virtual void PrepareEnumerator() {
            _iconEnumerator.SetInitialReels(GetInitialReels);
            _iconEnumerator.SetSpinedReels(GetSpinedReels);
        }

        /// <summary>
        /// Evaluated when PrepareEnumerator runs, so it returns the start-game response's reels at
        /// that moment.
        /// </summary>
        protected virtual List<List<int>> GetInitialReels {
            get { return _responseWrapper.REStartGameResponse.InitialReels; }
        }

        protected virtual List<List<int>> GetSpinedReels {
            get { return _responseWrapper.REStartGameResponse.SpinedReels; }
        }
    }
}
