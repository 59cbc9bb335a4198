/*
 * Places sticky wild entities during re-spins and removes them when re-spins end. Initialize puts
 * a lazy sticky-wild action in front of the existing animations of the next-process re-spin
 * transitions. It replaces the animations of the idle and free-spin recovery transitions into
 * re-spins outright. InitStickyWildAction creates entities only for restored positions whose icon
 * is in the list given to the constructor.
 */
namespace Plugin.Common.Slot.Components
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Evtero;
	using Evtero.Actions;
	using Evtero.Events;
	using Plugin.Common.Slot.ReelEngineExtentions;
	using ReelsEngine;
	using ReelsEngine.EventArgs.ReSpins;
	using Slots.Common.Plugin.Model;

	internal class ReSpinStickyWildComponent : StickyWildComponent
	{
		protected List<int> _stickyWildIndexes;

		public ReSpinStickyWildComponent(List<int> stickyWildIndexes) : base(0)
		{
			_stickyWildIndexes = stickyWildIndexes;
		}

		public override void Initialize()
		{
			_reelsGame.GameLogic.NextProcessToStartReSpin.Animation = new SequenceAction(
				new LazyAction(CreateStickyWildAction), _reelsGame.GameLogic.NextProcessToStartReSpin.Animation);

			_reelsGame.GameLogic.NextProcessToReSpin.Animation = new SequenceAction(
				new LazyAction(CreateStickyWildAction), _reelsGame.GameLogic.NextProcessToReSpin.Animation);

			_reelsGame.GameLogic.NextProcessToLastReSpin.Animation = new SequenceAction(
				new LazyAction(CreateStickyWildAction), _reelsGame.GameLogic.NextProcessToLastReSpin.Animation);

			// These transitions get only the sticky-wild action, and anything assigned to them
			// before is dropped.
			_reelsGame.GameLogic.IdleToLastReSpin.Animation = new LazyAction(CreateStickyWildAction);
			_reelsGame.GameLogic.IdleToReSpinRecovery.Animation = new LazyAction(CreateStickyWildAction);
			_reelsGame.GameLogic.IdleToStartReSpin.Animation = new LazyAction(CreateStickyWildAction);

			_reelsGame.GameLogic.FreeSpinRecoveryToLastReSpin.Animation = new LazyAction(CreateStickyWildAction);
			_reelsGame.GameLogic.FreeSpinRecoveryToStartReSpin.Animation = new LazyAction(CreateStickyWildAction);
		}

		public override void Subscribe()
        {
			_reelsGame.EndReSpin += ReelsGameOnEndReSpins;
        }

        /// <summary>
        /// Unsubscribes from all external events.
        /// </summary>
        public override void Unsubscribe()
        {
			if(_reelsGame != null) _reelsGame.EndReSpin -= this.ReelsGameOnEndReSpins;
		}

		protected void ReelsGameOnEndReSpins(End end)
		{
            // Every entity carrying the sticky wild marker is removed once re-spins end, so the
            // next round starts with none.
            _reelEngine.EntitiesEngine.RemoveEntitiesByFilter(StickyWildSystem.StickyWildMarker);
        }

        protected override EmptyAction InitStickyWildAction(List<int> restoredIconsIndexes, List<List<int>> viewReels, EmptyAction action)
        {
            foreach (var index in restoredIconsIndexes)
            {
                int idx = index;
                int reelIndex = idx%_slotParams.SlotColumns;
                int lineIndex = idx/_slotParams.SlotColumns;
                int drawIdx = viewReels[lineIndex][reelIndex];

                if (_stickyWildIndexes.Contains(drawIdx))
                {
                    action.Beginning += () => { _reelsGame.ReelEngine.CreateStickyWildEntity(reelIndex, lineIndex, drawIdx, _reelsGame.ReelEngine.IconModel);};
                    // Each match overwrites the duration, so it ends up as the collect animation
                    // length of the last matching icon; with no match the action keeps its
                    // incoming duration.
                    action.Duration = _reelsGame.ReelEngine.IconModel.Icon(drawIdx).CollectParallelAction("").Duration;
                }                
            }
            return action;
        }
    }
}
