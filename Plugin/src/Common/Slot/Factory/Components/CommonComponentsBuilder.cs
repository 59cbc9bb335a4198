using System;
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.ReelNetAPI;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.SlotEventSenders;
using Plugin.Common.Slot.SoundsComponents;
using Plugin.VideoSlot;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using StartGameResponse = Slots.Common.Plugin.Model.StartGameResponse;

namespace Plugin.Common.Slot.Factory.Components
{
    /// <summary>
    /// Builds the component set of one slot machine. BuildComponents runs the steps in a fixed
    /// order; a game's builder overrides single steps to add, swap or drop components.
    /// </summary>
    public class CommonComponentsBuilder : IDisposable
    {
        protected readonly List<SlotComponent> _components = new List<SlotComponent>();

        public FooterComponent FooterComponent { get; private set; }

        protected IEventAggregator EventAggregator { get; private set; }

        public void SetEventAggregator(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }

        public virtual IGraphicsSlotParams GetSlotParameters()
        {
            return new DefaultGraphicsSlotParams();
        }

        public virtual ProviderFactory BuildResponseProviderFactory()
        {
            return new NetAPIProviderFactory();
        }

        public virtual GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new BetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        public IEnumerable<SlotComponent> GetComponents()
        {
            return _components;
        }

        /// <summary>
        /// The slot game's scene hands its Game on; a slot always runs in a SlotsGame.
        /// </summary>
        public void BuildComponents(Evtero.Game game)
        {
            BuildComponents((SlotsGame)game);
        }

        /// <summary>
        /// The footer is built first, so every later step can hand FooterComponent on. The
        /// extra wins come before the experience and event senders, which may place a component
        /// ahead of the first runner (Slot85Builder); those come before the wild activator and the
        /// action plan builder, which may take components made there.
        /// </summary>
        public virtual void BuildComponents(SlotsGame game)
        {
            FooterComponent = BuildFooterComponent();
            if (FooterComponent != null)
                _components.Add(FooterComponent);

            BuildIPadComponent(game);
            BuildReelEngineComponent();
            BuildIconEnumeratorComponent();
            BuildIconModelComponent();
            BuildIconRenderObjectComponent();
            BuildAnimRenderObjectComponent();
            BuildLineRendererComponent();
            BuildReelsTouchAreaComponent();
            BuildSpinSoundModelsComponent();
            BuildLineCountComponent();
            BuildGameLogicComponent();
            BuildGameLogicComponentListener();
            BuildAnticipatorsActivatorComponent();
            BuildExtraWinComponents();
            BuildExperienceAndEvenSendersComponents();
            BuildWildActivatorComponent();
            BuildActionPlanBuilderComponent();
            BuildStartSlotAnimationComponent();
            BuildScatterGameComponent();
            BuildBonusGameComponent();
            BuildCentringSlotComponent();
            BuildAdditionalComponents();
        }

        protected virtual FooterComponent BuildFooterComponent()
        {
            return new FooterComponent();
        }

        protected virtual void BuildIPadComponent(SlotsGame game)
        {
        }

        protected virtual void BuildReelEngineComponent()
        {
            _components.Add(new BaseReelEngineComponent());
        }

        protected virtual void BuildIconEnumeratorComponent()
        {
            _components.Add(new IconEnumeratorComponent());
        }

        public virtual void BuildIconModelComponent()
        {
            _components.Add(new DefaultIconModelComponent());
        }

        protected virtual void BuildIconRenderObjectComponent()
        {
            _components.Add(new IconRenderObjectComponent());
        }

        protected virtual void BuildAnimRenderObjectComponent()
        {
            _components.Add(new AnimRenderObjectComponent());
        }

        protected virtual void BuildLineRendererComponent()
        {
            _components.Add(new LineRendererComponent());
        }

        public virtual void BuildReelsTouchAreaComponent()
        {
            _components.Add(new ReelsTouchAreaComponent());
        }

        protected virtual void BuildSpinSoundModelsComponent()
        {
            _components.Add(new SpinSoundModelsComponent());
        }

        /// <summary>
        /// Games whose line count is fixed add their line count component here.
        /// </summary>
        protected virtual void BuildLineCountComponent()
        {
        }

        protected virtual void BuildGameLogicComponent()
        {
            _components.Add(new BaseGameLogicComponent());
        }

        protected virtual void BuildGameLogicComponentListener()
        {
            _components.Add(new GameLogicComponentListener());
        }

        protected virtual void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new AnticipatorsActivatorComponent());
        }

        protected virtual void BuildExperienceAndEvenSendersComponents()
        {
            _components.Add(new ExperienceComponent());
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected virtual void BuildWildActivatorComponent()
        {
            var slotParameters = GetSlotParameters();
            _components.Add(new CommonWildActivatorComponent(slotParameters.SlotColumns, slotParameters.WildIcons));
        }

        protected virtual void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent());
        }

        /// <summary>
        /// Big and mega wins, the five-of-a-kind features, then level up, free double XP and
        /// rate us.
        /// </summary>
        protected virtual void BuildExtraWinComponents()
        {
            BuildMegaBigWinComponents();
            foreach (FiveOAKFeatureComponent component in BuildFiveOfAKindSpinComponents())
            {
                _components.Add(component);
            }
            _components.Add(new LevelUpComponent());
            _components.Add(new FreeDoubleXpComponent());
            _components.Add(new RateUsComponent());
        }

        protected virtual void BuildMegaBigWinComponents()
        {
            _components.Add(new BigWinComponent());
            _components.Add(new MegaWinComponent());
        }

        protected virtual IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        protected virtual void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotAnimationComponent());
        }

        /// <summary>
        /// Adds the scatter game only for parameters that name a scatter.
        /// </summary>
        protected virtual void BuildScatterGameComponent()
        {
            var scatterType = GetSlotParameters().ScatterType;
            if (scatterType != null)
                _components.Add(new BaseScatterGameComponent(scatterType));
        }

        protected virtual void BuildBonusGameComponent()
        {
            _components.Add(new StartBonusComponent());
        }

        protected virtual void BuildCentringSlotComponent()
        {
        }

        protected virtual void BuildAdditionalComponents()
        {
        }

        /// <summary>
        /// The components themselves belong to the game, which disposes them; the builder only
        /// lets go of them.
        /// </summary>
        public virtual void Dispose()
        {
            _components.Clear();
            FooterComponent = null;
        }
    }
}
