/*
 * Splits each full-field spin response into per-engine parts after the base request completes.
 * Initialize caches the shared response holder, reel mappings and engine set from the multi-engine
 * environment and builds one placeholder grid per engine. DoRequest then asks each engine's
 * mapping whether that engine is active and sets the engine's Active flag. It stores in the holder
 * either the engine's window of view reels and its renumbered win lines, or the placeholder and an
 * empty line list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evtero;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evtero.Content;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Factory.Components;
using Plugin.Common.Slot.Slot;
using Plugin.VideoSlot;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using Slots.Common.Exceptions;
using XLog;

namespace Plugin.Common.Slot.MultiEngine
{
	internal class MultiEngineGameStateMachineComponent : NewGameStateMachineComponent
	{
		private MultiEngineResponseHolder _responseHolder;
		private ReadOnlyCollection<MultiEngineReelMapping> _reelMappings;
		private MultiReelEngines _multiReelEngines;

		private List<List<int>>[] _emptyReels;

		public override void Initialize()
		{
			var environment = (MultiEngineMachineEnvironment) MachineEnvironment;
			_responseHolder = environment.MultiResponseHolder;
			_reelMappings = environment.ReelMappings;
			_multiReelEngines = environment.MultiReelEngines;
			_emptyReels = new List<List<int>>[environment.EnginesCount];
			for (int i = 0; i < environment.EnginesCount; i++)
			{
				var reelsParams = environment.MultiSlotParams.Params[i];

				var emptyReelsArray = new List<List<int>>(reelsParams.SlotColumns);
				for (int j = 0; j < reelsParams.SlotColumns; j++)
				{
					// Each column is SlotRows copies of -1; for 5 columns and 3 rows the grid is
					// five lists of three -1 values.
					emptyReelsArray.Add(Enumerable.Repeat(-1, reelsParams.SlotRows).ToList());
				}
				_emptyReels[i] = emptyReelsArray;
			}
			
			base.Initialize();
		}

		public override async Task<SpinResponse> DoRequest()
		{
			var spinResponse = await base.DoRequest();
			if (spinResponse != null)
			{
				// Clearing first leaves no entry from the previous spin behind; a null response
				// skips this and leaves the holder as it was.
				_responseHolder.Clear();
				for (int i = 0; i < _multiReelEngines.ReelEngines.Count; i++)
				{
					bool active = IsEngineActive(i, spinResponse.ViewReels);
					_responseHolder.IsActiveEngines[i] = active;
					if (active)
					{
						_multiReelEngines.ReelEngines[i].Active = true;
						_responseHolder.SubViewReels[i] = ExtractSubViewReels(i, spinResponse.ViewReels);
						_responseHolder.SubWinLines[i] = ExtractSubWinLines(i, spinResponse.WinLines);
					}
					else
					{
						_multiReelEngines.ReelEngines[i].Active = false;
						// IsActiveEngines[i] default value - false
						_responseHolder.SubViewReels[i] = _emptyReels[i];
						_responseHolder.SubWinLines[i] = new List<Line>(0);
					}
				}
			}
			return spinResponse;
		}

		protected virtual bool IsEngineActive(int index, List<List<int>> viewReels)
		{
			return _reelMappings[index].IsActive(viewReels);
		}

		List<List<int>> ExtractSubViewReels(int index, List<List<int>> viewReels)
		{
			return _reelMappings[index].ExtractSubViewReels(viewReels);
		}

		List<Line> ExtractSubWinLines(int index, List<Line> winLines)
		{
			return _reelMappings[index].ExtractSubWinLines(winLines);
		}
	}
}
