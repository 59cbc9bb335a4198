/*
 * Ties the wild animation to the footer: a started non-cycle wild animation puts the footer in
 * busy-stop, and its expansion returns it to idle-spin. Both are skipped while the current spin
 * result has free spins. The component takes the response wrapper in Load and hands it, with the
 * footer, to each activator it creates.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Evtero.Scene;
using Plugin.Common.Slot.Common.SuperStack;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot.Slot111;
using ReelsEngine;
using ReelsEngine.BaseGame;
using IGraphicsSlotParams = Plugin.Common.Slot.IGraphicsSlotParams;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot111
{
    class Slot111WildActivator : AdvancedWildActivator
    {
        FooterComponent _footer;
        ResponseWrapper _responseWrapper;

        public Slot111WildActivator([NotNull] SceneObject[][] wilds, Evtero.Vector2D symbolSize, SceneObject animIconHolder, IEnumerable<IconDescr> wildIndexes, IReelAnimationNameConvention nameConvention, FooterComponent footer, ResponseWrapper responseWrapper)
            : base(wilds, symbolSize, animIconHolder, wildIndexes, nameConvention)
        {
            _footer = footer;
            _responseWrapper = responseWrapper;
        }

        protected override void OnStarted(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            // During free spins the footer is not touched; a null spin result does not skip.
            if(_responseWrapper.SpinResult != null && _responseWrapper.SpinResult.freeSpins > 0)
                return;
            // Cycle animations repeat, so only the other animations change footer state.
            if (animationNum != CycleAnimation)
            {
                _footer.Footer.ToBusyStop();
            }
            
        }
		
		public void OnExpanded(int reelNum, int iconPosition, int iconIndex, int animationNum)
		{
			if (_responseWrapper.SpinResult != null && _responseWrapper.SpinResult.freeSpins > 0)
				return;

			if (animationNum != CycleAnimation)
			{
				_footer.Footer.ToIdleSpin();
			}
		}
    }

    class Slot111WildActivatorComponent : CommonWildActivatorComponent
    {
        FooterComponent _footer;
        ResponseWrapper _responseWrapper;

        public Slot111WildActivatorComponent(int slotColumns, IEnumerable<IconDescr> wildIndexes, int maxWildsPerReel, List<int> wildReelsIndexes, FooterComponent footer)
            : base(slotColumns, wildIndexes, maxWildsPerReel, wildReelsIndexes)
        {
            _footer = footer;
        }

        /// <summary>
        /// Load must run before CreateWildActivator, or the activator receives a null response
        /// wrapper.
        /// </summary>
        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
        }

        protected override IReelAnimationActivator CreateWildActivator(GameEnvironment gameEnvironment, SceneObject[][] wilds, SceneObject animIconHolder, IReelAnimationNameConvention nameConvention = null)
        {
            return new Slot111WildActivator(wilds, gameEnvironment.ReelConfig.SymbolSize, animIconHolder, _wildIndexes, nameConvention, _footer, _responseWrapper);
        }
    }

}
