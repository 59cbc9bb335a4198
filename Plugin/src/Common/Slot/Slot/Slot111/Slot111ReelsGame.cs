/*
 * Extends the progressive bonus reels game so each spin response gets a "mistery" symbol for the
 * icon enumerator, namely the most frequent ordinary icon on screen. It is reset to -1 when a
 * request starts and recomputed when the request state exits. The same exit handler clears the win
 * lines of the response that ends free spins. StartGame has to run before the first request,
 * because the handlers use the icon enumerator it fetches.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Evtero;
using Evtero.Actions;
using Evtero.SceneV2.Widgets;
using Newtonsoft.Json;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using static Plugin.Common.Slot.Events.FooterEvents;
using Plugin.Common.Slot.Factory.Components;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.ReelNetAPI;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using FreeSpinsStart = ReelsEngine.EventArgs.FreeSpins.Start;
using Game = Evtero.Game;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using StartGameResponse = ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse;

namespace Plugin.Common.Slot.Slot.Slot111
{
	class Slot111ReelsGame : ProgressiveBonusReelsGame
	{
		[NotNull] private Slot111IconEnumerator _iconEnumerator;

		public Slot111ReelsGame([NotNull] IGameConfig gameConfig, int progressiveGameId, int maxReSpinsQuantity, Func<List<ProgressiveState>, bool> progressiveChecker) : base(gameConfig, progressiveGameId, maxReSpinsQuantity, progressiveChecker)
		{
		}

	    protected override void CreateGameLogic()
	    {
	        base.CreateGameLogic();
            // Depends on currentResponse being set when the request state exits, since
            // GetMisterySymbol reads its ViewReels.
            GameLogic.MakeRequest.Exited += () =>
            {
                _iconEnumerator.MisterySymbol = GetMisterySymbol();
                // When free spins go from 1 to 0, that response's win lines are replaced with an
                // empty list.
                if (currentResponse != null && currentResponse.CurrentFreeSpins == 0 && previousResponse != null && previousResponse.CurrentFreeSpins == 1)
                {
                    currentResponse.WinLines = new List<Line>();
                }
            };
            GameLogic.MakeRequest.Entered += () =>
            {
                _iconEnumerator.MisterySymbol = -1;
            };
        }

	    public override void StartGame(GameEnvironment environment, StartGameResponse startGameResp)
		{
			base.StartGame(environment, startGameResp);
			// Becomes null if the environment's enumerator is of another type.
			_iconEnumerator = GameEnvironment.IconEnumerator as Slot111IconEnumerator;
		}

		/// <summary>
		/// Counts every visible icon, skipping progressive icons and icon 1, and returns the one
		/// with the highest count above 1; with no icon appearing twice it returns -1. Example:
		/// reels [[3,3,5],[5,5,1]] give 3→2 and 5→3, so 5. On a tie, the icon reached first in the
		/// dictionary's enumeration wins, because only a strictly greater count replaces it.
		/// </summary>
		int GetMisterySymbol()
		{
			int misterySymbol = -1;
			Dictionary<int, int> symbolsCountDictionary = new Dictionary<int, int>();
			foreach (List<int> item in currentResponse.ViewReels)
			{
				
				foreach (int i in item)
				{
					if (Slot111Helper.IsProgressiveIcon(i) || i == 1)
						continue;
					if (!symbolsCountDictionary.ContainsKey(i))
					{
						symbolsCountDictionary.Add(i, 1);
					}
					else
					{
						symbolsCountDictionary[i] += 1;
					}
				}
			}
			int maxFrequency = 1;
			foreach (KeyValuePair<int, int> keyValuePair in symbolsCountDictionary)
			{
				if (keyValuePair.Value > maxFrequency)
				{
					maxFrequency = keyValuePair.Value;
					misterySymbol = keyValuePair.Key;
				}
			}
			return misterySymbol;
		}
	}
}
