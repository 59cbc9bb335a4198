/*
 * After a spin, checks whether the free-spin series has just ended. That means the previous Run
 * saw exactly 1 free spin and this result shows 0. If so, it finds every cell holding id 3 in the
 * result's view reels and sets the matching stopped entity's drawable index to 3.
 * ProcessEnvironment must run first to resolve the drawable index, and Load to supply the game and
 * response. The free-spin count carries from one Run to the next.
 */
using BrivaRix.Common.Utils;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.States;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Common.Slot.Slot.Slot72
{
	/// <summary>
	/// Плагин мвняющий иконки принцесс после их полного перехода в скаттер
	/// </summary>
    class Slot72IconChangeComponent: EnvironmentComponent, IRunnerComponent
    {
        /// <summary>
        /// Used both as the id searched for in the view reels and as the drawable value written
        /// back.
        /// </summary>
        const int _princessID = 3;

		BaseReelsGame _reelsGame;
		ResponseWrapper _responseWrapper;

        List<Tuple<int, int>> _iconsInfo = new List<Tuple<int, int>>();
        Index _drawableIdIndex;
        int _previousFreeSpinsAmount = -1;


        public override void ProcessEnvironment (MachineEnvironment environment)
        {
            _drawableIdIndex = environment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
        }

		public override void Load (LoadContext context)
		{
			_reelsGame = context.ReelsGame;
			_responseWrapper = context.ResponseWrapper;
		}


        public void Run(Awaiter<bool> awaiter)
        {
            // Falls back to the game response's last spin result when no current spin result is
            // set.
            var spinResult = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;
            // While free spins remain, only the count is remembered. For example, a stored 1
            // followed by a result with 0 lets the next call proceed.
            if(spinResult.freeSpins > 0)
            {
                _previousFreeSpinsAmount = spinResult.freeSpins;
                return;
            }
            else if(_previousFreeSpinsAmount != 1 && spinResult.freeSpins == 0)
            {
                return;
            }

            var iconsInfo = spinResult.viewReels;

            _iconsInfo = GetIconsList(iconsInfo);
            if(_iconsInfo.Any())
            {
                ProcessIconsChange(iconsInfo);
            }

            // Reset so that the following ordinary spin does not repeat the change.
            _previousFreeSpinsAmount = -1;
        }

        private void ProcessIconsChange(List<List<int>> viewReels)
        {
            for(int i = 0; i < _iconsInfo.Count; ++i)
            {
                // Item2 (position within the inner list) is passed first and Item1 (outer list
                // index) second.
                _reelsGame.ReelEngine.GetStopedEntity(_iconsInfo[i].Item2, _iconsInfo[i].Item1).Set(_drawableIdIndex, _princessID);
            }
        }

        private List<Tuple<int, int>> GetIconsList(List<List<int>> viewReels)
        {
            var result = new List<Tuple<int, int>>();
            for(int i = 0; i < viewReels.Count; ++i)
            {
                for(int j = 0; j < viewReels[i].Count; ++j)
                {
                    if(viewReels[i][j] == _princessID)
                    {
                        result.Add(new Tuple<int, int>(i, j));
                    }
                }
            }

            return result;
        }
    }
}
