/*
 * Six-of-a-kind feature built on the five-of-a-kind component. It runs when the five-of-a-kind
 * flag is on, IsWegaBigWinGained is false and the spin has a qualifying six-icon line. It then
 * announces a popup and sends an NKindeInRow message carrying the six-of-a-kind scene path.
 */
using System.Linq;
using Plugin.Common.Minigame;
using Plugin.Common.Slot.Components;
using static Plugin.Common.Slot.Events.ExtraWinEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Plugin.Model;
using SpinResult = Slots.Common.Plugin.Model.SpinResult;
using WinLineResult = Slots.Common.Plugin.Model.WinLineResult;

namespace Plugin.Common.Slot.Slot.Slot90
{
    class SixOfKindeComponent : FiveOAKFeatureComponent
    {
        const int SIX_COUNT = 6;
        private const string SCENE_PATH = "slot/popups/six_of_a_kind/scene.object";
        /// <summary>
        /// AddRef is taken on a supplied awaiter before the messages go out; when there is none,
        /// NKindeInRow gets a fresh Awaiter instead.
        /// </summary>
        protected override void RunInternal(Awaiter awaiter)
        {
            if (awaiter != null) awaiter.AddRef();
            CommunicationComponentsManager.SendMessage(Name, new BaseSlotComponentMessage());
            MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();
            MachineEnvironment.EventAggregator.SendMessage(new NKindeInRow(awaiter ?? new Awaiter(), SIX_COUNT, SCENE_PATH));
        }

        protected override bool IsRun
        {
            get { return _pluginFeatures.IsFiveOfKindEnabled && !IsWegaBigWinGained && IsSixOfKinde(_responseWrapper.SpinResult); }
        }
        /// <summary>
        /// The win must reach twice bet times lines before any line counts; for example, bet 1 on
        /// 20 lines needs 40. The line must have six icons and be neither scatter nor bonus.
        /// </summary>
        private static bool IsSixOfKinde(SpinResult spinResult)
        {
            if (spinResult.winAmount >= spinResult.bet.value * spinResult.linesCount*2)
            {
                return spinResult.winLines.Any(line => line.icons.Count == SIX_COUNT && !line.scatter && !line.bonus);
            }
            return false;
        }
    }
}
