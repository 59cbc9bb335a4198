/*
 * Puts sticky wilds on row 0 of reels during respins and clears them on the first spin after
 * respins end. The constructor returns CreateStickyWild to its caller through the ref delegate, to
 * be called with a reel number. Initialize attaches the sticky-wild action to five transitions.
 * Subscribe replaces ReelsGameOnEndReSpins with OnEndReSpins, which then arms OnSpin for the next
 * request.
 */
using Evtero.Actions;
using Plugin.Common.Slot.Components;
using ReelsEngine;
using ReelsEngine.BaseGame;
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Common.Slot.ReelEngineExtentions;
using Evtero;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Slot.Slot86
{
	class Slot86StickyWildComponent : ReSpinStickyWildComponent
	{
		private Game _game;
		private FooterComponent _footerComponent;

		public Slot86StickyWildComponent(List<int> stickyWildIndexes, ref Action<int> OnWildAnimEnded, FooterComponent footerComponent) : base(stickyWildIndexes)
		{
            OnWildAnimEnded = CreateStickyWild;

            _footerComponent = footerComponent;
        }

		public override void Initialize()
		{
			_reelsGame.GameLogic.IdleToLastReSpin.Animation = new LazyAction(CreateStickyWildAction);
			_reelsGame.GameLogic.IdleToReSpinRecovery.Animation = new LazyAction(CreateStickyWildAction);
			_reelsGame.GameLogic.IdleToStartReSpin.Animation = new LazyAction(CreateStickyWildAction);
			_reelsGame.GameLogic.FreeSpinRecoveryToLastReSpin.Animation = new LazyAction(CreateStickyWildAction);
			_reelsGame.GameLogic.FreeSpinRecoveryToStartReSpin.Animation = new LazyAction(CreateStickyWildAction);
			_reelsGame.OnSlotStop += OnSlotStop;
		}

		public override void Subscribe()
		{
			base.Subscribe();

            // Обработка события в ReelGame.ProcessReSpinAnimation
            _reelsGame.EndReSpin -= ReelsGameOnEndReSpins;
            // Этот код должен выполнить в самом последнем слоте
            _reelsGame.EndReSpin += OnEndReSpins;
		}

        public override void Unsubscribe()
		{
			base.Unsubscribe();
			if (_reelsGame != null && _reelsGame.GameLogic != null)
			{
				_reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
				_reelsGame.OnSlotStop -= OnSlotStop;
			}
		}

		// После спина убираем статичные wilds.
		private void OnSpin()
		{
			// Acts only on a spin with no respins left; until then OnSpin stays subscribed and the
			// wilds remain.
			if (_responseWrapper.SpinResult == null || _responseWrapper.SpinResult.reSpinCount != 0
				|| _reelsGame == null || _reelsGame.ReelEngine == null || _reelsGame.ReelEngine.EntitiesEngine == null)
			{
				return;
			}

			// OnSpin removes itself, so it runs once per finished respin series until OnEndReSpins
			// adds it again.
			_reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;

			foreach (var entity in _reelsGame.ReelEngine.EntitiesEngine.GetAllEntities().Array)
			{
				_reelsGame.ReelEngine.SetVisible(entity, true);
			}

			_reelEngine.EntitiesEngine.RemoveEntitiesByFilter(StickyWildSystem.StickyWildMarker);
		}

		protected void OnSlotStop()
		{
            var result = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;
            if (result == null || result.reSpinCount == 0)
			{
				return;
			}

			// The footer shows its busy spin state while respins remain.
			_footerComponent.Footer.ToBusySpin();
		}

		protected void OnEndReSpins(ReelsEngine.EventArgs.ReSpins.End end)
        {
            _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
		}

        public override void Load(LoadContext context)
        {
            base.Load(context);

            _game = context.Game;
        }

        private void CreateStickyWild(int reelNum)
        {
            // Uses the game response's last spin result when there is no current one, and does
            // nothing unless respins remain.
            var result = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;
            if (result == null || result.reSpinCount == 0)
            {
                return;
            }

            // Хардкод но ничего не поделаешь..
            int iconId = reelNum == 2 ? 14 : 31;

            // Reel 2 uses icon 14 and all other reels use 31. The id is scaled by 100, so 31
            // becomes 3100, and the entity goes on row 0, whose real icon is then hidden.
            _reelsGame.ReelEngine.CreateStickyWildEntity(reelNum, 0, iconId * 100, _reelsGame.ReelEngine.IconModel);

			// Скрываем исходный символ.
			var realIconEntity = _reelsGame.ReelEngine.GetStopedEntity(reelNum, 0);

			_reelsGame.ReelEngine.SetVisible(realIconEntity, false);
        }

		protected override EmptyAction InitStickyWildAction(List<int> restoredIconsIndexes, List<List<int>> viewReels, EmptyAction action)
		{
			var zeroStringIndexes = new List<int>();
			foreach (var iconIndex in restoredIconsIndexes)
			{
				int reelIndex = iconIndex % _slotParams.SlotColumns;
				// сделано что бы на одном слоте было 1 стикиВилд
				if (zeroStringIndexes.Contains(reelIndex))
				{
					continue;
				}

				// The reel is recorded before the icon check, so a reel whose first index fails is
				// not retried with its later indexes.
				zeroStringIndexes.Add(reelIndex);

				int lineIndex = iconIndex / _slotParams.SlotColumns;
				// This grid is indexed by line first and then by reel.
				var iconType = viewReels[lineIndex][reelIndex];

				// Подменяем на wild.
				if (iconType == 28)
				{
					iconType = reelIndex == 2 ? 14 : 31;
				}

				// Проверяем на сплошную колону.
				if (!_stickyWildIndexes.Contains(iconType))
				{
					continue;
				}

				// reelIndex and iconType are new on each iteration, so each handler creates the
				// wild for its own reel on row 0 when the action begins.
				action.Beginning += () => _reelsGame.ReelEngine.CreateStickyWildEntity(reelIndex, 0, iconType * 100, _reelsGame.ReelEngine.IconModel);
				// Each qualifying reel overwrites the duration, so the action lasts as long as the
				// last qualifying reel's one-frame icon animation.
				action.Duration = _reelsGame.ReelEngine.IconModel.Icon(iconType * 100, oneFrameAnimation: true).CollectParallelAction().Duration;
			}

			return action;
		}
	}
}
