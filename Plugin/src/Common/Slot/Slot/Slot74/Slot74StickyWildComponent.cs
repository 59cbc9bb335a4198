/*
 * Shows sticky wilds during re-spins by creating a sticky princess entity across a whole reel.
 * Construction hands CreateStickyWildAction back through a ref delegate, so the caller can trigger
 * it for a reel number. Initialize sets the same method as the animation of five re-spin
 * transitions. InitStickyWildAction extends the base restore action so that restored wild
 * positions come back as sticky reels. Each triggered reel runs through an ActionActivator on the
 * game, which Unload stops.
 */
using System;
using System.Collections.Generic;
using Evtero;
using ReelsEngine.BaseGame;
using Evtero.Actions;
using Plugin.Common.Slot.Components;
using Evtero.States;
using ReelsEngine;
using Plugin.Common.Slot.ReelEngineExtentions;

namespace Plugin.Common.Slot.Slot.Slot74
{
    internal class Slot74StickyWildComponent : ReSpinStickyWildComponent
    {
        /// <summary>
        /// Icon drawn for a sticky wild reel; a restored icon equal to WILD_CORRECT_ICON_ID is
        /// drawn as this id.
        /// </summary>
        const int STICKY_PRINCESS_ICON_ID = 12;
        const int WILD_CORRECT_ICON_ID = 2;
        /// <summary>
        /// Activator for the latest sticky action; a new call replaces the reference, and the
        /// action's Done clears it.
        /// </summary>
        private ActionActivator _stikyActionActivator;
        private Game _game;

        public Slot74StickyWildComponent(List<int> stickyWildIndexes, ref Action<int> OnWildAnimEnded)
            : base(stickyWildIndexes)
        {
            // The caller's delegate now points at this instance's CreateStickyWildAction.
            OnWildAnimEnded = CreateStickyWildAction;
        }

        public override void Initialize()
        {
            // Each listed re-spin transition plays a LazyAction built from CreateStickyWildAction
            // in place of its previous animation.
            _reelsGame.GameLogic.IdleToLastReSpin.Animation = new LazyAction(CreateStickyWildAction);
            _reelsGame.GameLogic.IdleToReSpinRecovery.Animation = new LazyAction(CreateStickyWildAction);
            _reelsGame.GameLogic.IdleToStartReSpin.Animation = new LazyAction(CreateStickyWildAction);
            _reelsGame.GameLogic.FreeSpinRecoveryToLastReSpin.Animation = new LazyAction(CreateStickyWildAction);
            _reelsGame.GameLogic.FreeSpinRecoveryToStartReSpin.Animation = new LazyAction(CreateStickyWildAction);
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _game = context.Game;
        }

        public override void Unload(LoadContext context)
        {
            if (_stikyActionActivator != null)
            {
                _stikyActionActivator.Stop();
            }

            base.Unload(context);
        }

        /// <summary>
        /// Creates the sticky entity for the reel from row 0 with the princess icon when the action
        /// begins. The action lasts as long as that icon's parallel animation, and it runs
        /// independently of the reel action flow through its own activator.
        /// </summary>
        private void CreateStickyWildAction(int reelNum)
        {
            EmptyAction paralelActions = new EmptyAction();
            paralelActions.Beginning += () =>
            {
                    _reelsGame.ReelEngine.CreateStickyWildEntity(reelNum,0,STICKY_PRINCESS_ICON_ID,
                    _reelsGame.ReelEngine.IconModel);
            };
            paralelActions.Duration = _reelsGame.ReelEngine.IconModel.Icon(STICKY_PRINCESS_ICON_ID, true, 0).CollectParallelAction().Duration;
            paralelActions.Done += () =>
            {
                // Stopping from Done lets Unload skip this activator, since the field is then
                // null.
                _stikyActionActivator.Stop();
                _stikyActionActivator = null;
            };
            _stikyActionActivator = new ActionActivator(_game, paralelActions);
            _stikyActionActivator.Start();
        }

        /// <summary>
        /// restoredIconsIndexes are flat cell indexes: reel = index % SlotColumns and row = index /
        /// SlotColumns. With 5 columns, index 12 is reel 2, row 2. Only the first restored index of
        /// each reel is checked. viewReels is read as [row][reel].
        /// </summary>
        protected override EmptyAction InitStickyWildAction(List<int> restoredIconsIndexes, List<List<int>> viewReels, EmptyAction action)
        {
            List<int> stickyWildReels = new List<int>();

            foreach (int iconIndex in restoredIconsIndexes)
            {
                var iindex = iconIndex;
                var reelIndex = iindex % _slotParams.SlotColumns;
                if (!stickyWildReels.Contains(reelIndex))
                {
                    stickyWildReels.Add(reelIndex);

                    int i = iconIndex / _slotParams.SlotColumns;
                    var drawIdx = viewReels[i][reelIndex];

                    if (_stickyWildIndexes.Contains(drawIdx))
                    {
                        if (drawIdx == WILD_CORRECT_ICON_ID)
                        {
                            drawIdx = STICKY_PRINCESS_ICON_ID;
                        }
                        // reelIndex and drawIdx are loop-local, so each handler keeps its own reel
                        // and icon. The Duration assignment replaces, rather than adds to, any
                        // earlier one, so the last matching reel sets it.
                        action.Beginning += () => _reelsGame.ReelEngine.CreateStickyWildEntity(reelIndex, 0, drawIdx,
                                _reelsGame.ReelEngine.IconModel);
                        action.Duration = _reelsGame.ReelEngine.IconModel.Icon(drawIdx, true, 0).CollectParallelAction().Duration;
                    }
                }
            }
            return action;
        }
    }
}
