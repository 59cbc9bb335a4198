/*
 * Plays footer button sounds in response to slot events, handing each one to a FooterSoundModel
 * built at load time. For lines and bet it keeps the last known count, seeded from the bet manager
 * in Initialize. It compares each new count with that stored count to choose between the increase
 * and decrease sounds.
 */
using System;
using Plugin.Common.Slot.Components;
using static Plugin.Common.Slot.Events.BetEvents;
using static Plugin.Common.Slot.Events.FooterEvents;
using static Plugin.Common.Slot.Events.PaytableEvents;
using static Plugin.Common.Slot.Events.SoundEvents;
using Plugin.Common.Slot.Slot;
using Slots.Common;
using XLog;

namespace Plugin.Common.Slot {
    public class FooterSoundComponent : ListenerSlotComponent,
		IListener<LinesChanged>,
		IListener<BetChanged>,
		IListener<SpinPressed>,
		IListener<StopPressed>,
		IListener<MaxLinesPressed>,
		IListener<StopAutoSpinPressed>,
		IListener<PaytableIsClosed>,
		IListener<PaytableIsOpened>,
		IListener<StartFreeSpinsClose> {
        private FooterSoundModel _model;

        private long _lines;
        private long _bet;

        public override void Load(LoadContext context) {
            _model = FooterSoundModel.Create(context.SoundsScene, context.Tickable);
        }

        public override void Initialize() {
            _lines = MachineEnvironment.BetManager.LinesCount;
            _bet = MachineEnvironment.BetManager.FeatureValue;
        }

        public void Handle(LinesChanged message) {
            // An unchanged count plays nothing and keeps the stored value.
            if (_lines == message.Count) {
                return;
            }
            
            // A rise plays the increase sound unless it came from the max bet button, which stays
            // silent; a fall always plays decrease. For example, a stored 10 and a message of 20
            // play increase and store 20.
            if (_lines < message.Count) {
                if(!message.IsMaxBetButtonPressed)
                    _model.Increase();
            } else {
                _model.Decrease();
            }
            _lines = message.Count;
        }

        public void Handle(BetChanged message) {
            // Same rule as for lines, applied to the bet value.
            if (_bet == message.Count) {
                return;
            }

            if (_bet < message.Count) {
                if(!message.IsMaxBetButtonPressed)
                    _model.Increase();
            } else {
                _model.Decrease();
            }
            _bet = message.Count;
        }

        public void Handle(SpinPressed message) {
            _model.Spin();
        }

        /// <summary>
        /// StopPressed and StopAutoSpinPressed share the stop sound.
        /// </summary>
        public void Handle(StopPressed message) {
            _model.Stop();
        }

        public void Handle(StopAutoSpinPressed message) {
            _model.Stop();
        }

        public void Handle(PaytableIsOpened message) {
            _model.PaytableOpened();
        }

        public void Handle(PaytableIsClosed message) {
            _model.PaytableClosed();
        }

		public void Handle(MaxLinesPressed message) {
			_model.Spin();
		}

		public void Handle(StartFreeSpinsClose message) {
			_model.StartFreeSpins();
		}

    }
}
