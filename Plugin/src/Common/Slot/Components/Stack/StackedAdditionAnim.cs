/*
 * While a stacked symbol animates, this also animates win-line icons outside the stack's reels
 * that match the stacked icon or a wild. SetLastResponse stores the view reels and win lines and
 * must be called before OnAnimStarted. OnAnimStarted gathers flat indexes from win lines longer
 * than the stack's width, keeps those outside its reel range, turns them into stopped entities and
 * starts their animations. OnAnimEnded stops the entities recorded for that stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Events;
using Evtero.Scene;
using static Plugin.Common.Slot.Events.SlotEvents;
using Plugin.Common.Slot.ReelEngineExtentions;
using Plugin.Common.Slot.Slot;
using ReelsEngine;
using Slots.Common.Plugin.Model;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Components.Stack
{
    public class StackedAdditionAnim : IDisposable
    {
		private List<List<int>> _viewReels;
		private List<int> _wilds; 
		private HashSet<int> _winLineIcons;
		private List<WinLineResult> _winLines;
		private Dictionary<Stack, List<Entity>> _playIcons = new Dictionary<Stack, List<Entity>>();
		private ReelsEngine.ReelEngine _reelsEngine;

		public StackedAdditionAnim(ReelsEngine.ReelEngine reelsEngine, List<int> wilds)
		{
			this._reelsEngine = reelsEngine;
			this._wilds = wilds;
		}

		public void SetLastResponse(SpinResult response)
		{
			if (response != null)
			{
				_viewReels = response.viewReels;
				// Win lines are replaced only when the response has both super stacks and win
				// lines; otherwise the previous lines remain.
				if (response.superStacks != null && response.winLines != null)
				{
					_winLines = response.winLines;
				}
			}
		}


		public void OnAnimStarted(Stack stack)
		{
			if (_reelsEngine == null || _viewReels == null)
				return;

			// For example, a stack starting at reel 1 with width 2 covers reels 1 and 2, so
			// lastStackReel is 2.
			int lastStackReel = stack.FirstIconPos.Width + stack.Size.Width - 1;

			_winLineIcons = new HashSet<int>();
			foreach (var winline in _winLines)
			{
				// Entries are kept by their position in the line: those before the stack's first
				// reel or after its last. The values are flat view-reel indexes.
				if (winline.icons.Count > stack.Size.Width)
				{
					_winLineIcons.UnionWith(winline.icons.Where((item, index) => index < stack.FirstIconPos.Width || index > lastStackReel));
				}
			}

			var entities = GetEntitiesForAnim(stack.IconId);
			foreach (var entity in entities)
			{
				_reelsEngine.StartAnimation(entity);
			}
			if (entities.Count != 0)
			{
				// Only stacks with entities are recorded. Starting the same stack twice without an
				// end makes Add throw.
				_playIcons.Add(stack, entities);
			}
		}

		protected virtual bool IsAnimatedIcon(int icon, int stackedIcon)
		{
			// An icon animates if it equals the stacked icon or is in the wild list, and
			// subclasses can change this test.
			return icon == stackedIcon || _wilds.Contains(icon);
		}

		private List<Entity> GetEntitiesForAnim(int iconId)
		{
			int columnsCount = _viewReels.FirstOrDefault().Count;
			List<Entity> result = new List<Entity>();
			foreach (int indx in _winLineIcons)
			{
				int lineIndex = indx / columnsCount;
				int reelPos = indx % columnsCount;
				if (IsAnimatedIcon(_viewReels[lineIndex][reelPos], iconId))
				{
					var icon = _reelsEngine.GetStopedEntity(reelPos, lineIndex);
					result.Add(icon);
				}
			}
			return result;
		}

		public void OnAnimEnded(Stack stack)
		{
			List<Entity> entities;
			// Stacks that had no matching entities have no entry, so nothing is stopped for them.
			if (_playIcons.TryGetValue(stack, out entities))
			{
				foreach (var entity in entities)
				{
					_reelsEngine.StopAnimation(entity);
				}
				_playIcons.Remove(stack);
			}
		}

		public void Dispose()
		{
			_viewReels = null;
			_wilds = null;
			_winLineIcons = null;
			_winLines = null;
			_reelsEngine = null;
			_playIcons = null;
		}
    }
}
