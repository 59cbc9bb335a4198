/*
 * Shows a promotion win pop-up after a spin when the game's pay table contains the promotion
 * marker icon. Load stores the response wrapper that Initialize reads, and Initialize decides once
 * whether the promotion is enabled, announcing it when it is. Run is then called with an awaiter
 * and shows the pop-up only when the promotion is enabled and a PromoSlotComponentMessage is
 * waiting under this component's name.
 */
namespace Plugin.Common.Slot.Components
{
    using System;
    using System.Linq;
    using NameConventions;
    using ReelsEngine;
    using Plugin.Common.Slot.Events;
    using static Plugin.Common.Slot.Events.ExtraWinEvents;
    using static Plugin.Common.Slot.Events.SlotEvents;
    using Slots.Common;

    internal class RandomMultiplierPromoComponent : SlotComponent, IRunnerComponent
    {
        public const  string Name = "RandomMultiplierPromoComponent"; 
        private const string PROMOTION_ICON_NAME = "Fake icon for mobile trigger";
        private const string WIN_SCENE_PATH = "bonus/win/scene.object";
        
        private ResponseWrapper _responseWrapper;

        private bool _promotionEnabled;

        public bool PromotionEnabled
        {
            get
            {
                return _promotionEnabled;
            }
            // Only setting true sends EnablePromotion; setting false just stores the flag.
            private set
            {
                _promotionEnabled = value;
                if (value)
                    MachineEnvironment.EventAggregator.SendMessageAsync<EnablePromotion>();
            }
        }

        public override void Load(Slot.LoadContext context)
        {
            _responseWrapper = context.ResponseWrapper;            
        }

        
        public override void Initialize()
        {            
            // With no game response or pay table the flag keeps its default of false; the marker
            // name match ignores case.
            if (_responseWrapper.GameResponse != null && _responseWrapper.GameResponse.payTable != null)
                PromotionEnabled = _responseWrapper.GameResponse.payTable.Any(i => i.name.Equals(PROMOTION_ICON_NAME, StringComparison.OrdinalIgnoreCase));
        }
        
        private void ShowPromoPopup(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response, Awaiter<bool> awaiter)
        {  
            // The reference is added before sending, so whoever awaits the awaiter waits until the
            // pop-up releases it.
            awaiter.AddRef();  
            MachineEnvironment.EventAggregator.SendMessage(new PromotionWin(awaiter, response.WinAmount, response.RandomEventMultiplier, WIN_SCENE_PATH));    
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // When disabled or no fitting message is found, no reference is added and the awaiter
            // is left untouched.
            if (PromotionEnabled)
            {
                var message = CommunicationComponentsManager.GetMessage(Name) as PromoSlotComponentMessage;
                if (message != null)
                    ShowPromoPopup(message.Response, awaiter);
            }
        }
    }
}
