/*
 * Builds a four-row slot with three wild features (sticky, substitute and curtain) that share one
 * MusketeerComponent created in the constructor. Each feature receives that instance and
 * FooterComponent. The experience hook registers the same instance in _components and adds nothing
 * else. A Slot65-specific response provider factory, an expanding scatter with id 1 and a bet
 * manager built with 10 complete the setup.
 */
using System.Collections.Generic;
using Evtero;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot65;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace Plugin.Common.Slot.Factory.Components
{
	public class Slot65Builder : CommonComponentsBuilder
	{
	    /// <summary>
	    /// Created once per builder, so the wild components and the registered component are the
	    /// same object.
	    /// </summary>
	    private MusketeerComponent _musketeerComponent;

	    public Slot65Builder()
	    {
	        _musketeerComponent = new MusketeerComponent();
	    }

        public override IGraphicsSlotParams GetSlotParameters()
		{
			// Ids 13, 14 and 20, used by the wild components below, all appear here along with 2.
			return new DefaultGraphicsSlotParams {
				SlotRows = 4, WildIcons = new List<IconDescr> {
					new IconDescr(2,   1),
                    new IconDescr(20,  1),
                    new IconDescr(13,  1),
                    new IconDescr(14,  1)
				}
			}; 
		}

        public override ProviderFactory BuildResponseProviderFactory()
        {
            return new Slot65ResponseProviderFactory();
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        protected override void BuildScatterGameComponent()
        {
            _components.Add(new AdvancedScatterGameComponent(
                scatter: new ScatterType(isConvertTypeInt: true, scatterId: 1),
                 isExpandingScatter: true,
                horizontalPosition: 0.7f));
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, Slots.Common.Plugin.Model.StartGameResponse startGame, GameSession gameSession)
        {
            return new BetManager(gameSubTypeId, startGame, gameSession, EventAggregator, 10);
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            _components.Add(new IPadComponent(new Vector2D(-50, 12), new Vector2D(1.08f, 1.08f)));
        }

        protected override void BuildWildActivatorComponent()
        {
            // Tied to icon 13, with 3 as the last argument.
            _components.Add(new Slot65StickyWildComponent(_musketeerComponent, FooterComponent, 13, 3));
            // Tied to icon 20, also with 3 as the last argument.
            _components.Add(new Slot65SubstituteWildComponent(_musketeerComponent, FooterComponent, 20, 3));
            // The curtain component is tied to icon 14 and takes no trailing count.
            _components.Add(new Slot65CurtainComponent(_musketeerComponent, FooterComponent, 14));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // This is the only component added by this hook, because the base version is not
            // called.
            _components.Add(_musketeerComponent);
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new Slot.StartSlotAnimationComponent("sound", false));
        }
    }
}
