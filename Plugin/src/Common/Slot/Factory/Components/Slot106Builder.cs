/*
 * Configures a 6x6 respin slot by filling the shared _components list through builder hooks.
 * GetSlotParameters creates both the reel parameters and the slot parameters and stores them in
 * fields. The icon enumerator, reel engine, action plan builder and respins animation hooks pass
 * those stored objects on, so they must run after GetSlotParameters or they receive null. The
 * footer hook creates the total-win animation component that the footer is built with and that
 * BuildAdditionalComponents later adds to the list, so that order matters too.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.RespinsSlot;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot102;
using Plugin.Common.Slot.Slot.Slot106;
using Plugin.Common.Slot.Slot.Slot87;
using Plugin.Common.Slot.Slot.Slot89;
using Plugin.Common.Slot.Slot.Slot94;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.SlotEventSenders;
using Plugin.VideoSlot;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Factory.Components
{
	internal class Slot106Builder : CommonGameStateMachineBuilder
	{
		private RobinHoodSlotParams _slotParameters;
		private RobinHoodReelParams _reelParameters;
		private TotalWinAnimationComponent _totalWinAnimationComponent;

		protected override FooterComponent BuildFooterComponent()
		{
			_totalWinAnimationComponent = new TotalWinAnimationComponent();
			return new FooterWithTotalWinComponent(_totalWinAnimationComponent) { IsMaxBetMode = true };
		}

		/// <summary>
		/// Each call builds new parameter objects and overwrites both fields, so components created
		/// from an earlier call keep the older instances.
		/// </summary>
		public override IGraphicsSlotParams GetSlotParameters()
		{
			_reelParameters = new RobinHoodReelParams
			{
				Characters = new List<int>() { 3, 4, 5, 6 },
				RespinnedReels = new List<int>() { 3, 4, 5 },
				WildId = 2,
				BonusId = 1
			};
			// The slot parameters wrap the reel parameters just built, so both refer to the same
			// reel object.
			_slotParameters = new RobinHoodSlotParams(_reelParameters)
			{
				SlotRows = 6,
				SlotColumns = 6,
				SuperSymbols = new List<Symbol>() { new Symbol(1, 2, 1) },
				LowIcons = new List<int>() { 10, 11, 12, 13 },
				WildIcons = new List<IconDescr>() { new IconDescr(2, 1) }
			};

			return _slotParameters;
		}

		/// <summary>
		/// This does not call the base implementation, so only these two senders are added by this
		/// hook.
		/// </summary>
		protected override void BuildEventSenders()
		{
			_components.Add(new RespinFooterEventSenderComponent());
			_components.Add(new PopupEventSenderComponent());
		}

		/// <summary>
		/// This also skips the base. The respins animation component gets the same reel parameter
		/// object stored by GetSlotParameters.
		/// </summary>
		protected override void BuildGameLogicComponent()
		{
			_components.Add(new RespinStateMachineComponent());
			_components.Add(new RobinHoodRespinsAnimationComponent(_reelParameters));
			_components.Add(new UpperOrderedIconsDrawOrderComponent(new List<int>() { 1, 121, 16, 17, 18, 19, 20 }));
		}

		protected override void BuildWildActivatorComponent()
		{
		}

		protected override void BuildIconEnumeratorComponent()
		{
			_components.Add(new RobinHoodIconEnumeratorComponent(_reelParameters, _slotParameters));
		}

		/// <summary>
		/// The character provider is added before the reel engine, and both rely on the stored reel
		/// parameters being set.
		/// </summary>
		protected override void BuildReelEngineComponent()
		{
			_components.Add(new RobinHoodCharacterProviderComponent(_reelParameters));
			_components.Add(new RobinHoodReelEngineComponent());
		}

		protected override void BuildActionPlanBuilderComponent()
		{
			_components.Add(new RobinHoodActionPlanBuilderComponent(_reelParameters));
		}

		protected override void BuildAdditionalComponents()
		{
			// Base components go first. The total-win animation component made in
			// BuildFooterComponent is added last, and it would be null here if the footer hook had
			// not run yet.
			base.BuildAdditionalComponents();
			_components.Add(new FreeSpinsOrMinigameScatterComponent(new RobinHoodScatterBonus(EventAggregator).WithId(1)));
			_components.Add(new StickyIconComponent());
			_components.Add(new RhombusSlotTouchHookComponent());
			_components.Add(new RespinsFreeSpinsBgSoundComponent("play", "stop", new[] { "fs_bg_sound" }));
			_components.Add(new RandomSlotSoundsComponent(false));
			_components.Add(_totalWinAnimationComponent);
		}

		protected override void BuildStartSlotAnimationComponent()
		{
			_components.Add(new StartSlotPopupComponent("start", "popups/start_slot.object"));
		}

		public override void BuildIconModelComponent()
		{
			_components.Add(new SymbolIconModelComponent());
		}

		/// <summary>
		/// Returns an empty list, so this game produces no five-of-a-kind spin components.
		/// </summary>
		protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
		{
			return new List<FiveOAKFeatureComponent>(0);
		}

		protected override void BuildAnticipatorsActivatorComponent()
		{
			_components.Add(new AnticipatorsActivatorComponent());
		}

		public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
		{
			return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
		}

		protected override void BuildGameLogicComponentListener()
		{
			_components.Add(new RespinsAutoSpinLogicComponentListener(FooterComponent));
		}
	}
}
