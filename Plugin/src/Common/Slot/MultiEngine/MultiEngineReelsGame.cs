/*
 * Runs several reel engines as one game; the last config goes to the base and all configs are kept
 * in GameConfigs. After the base creates the game, the engines from the environment's
 * MultiReelEngines are collected. Update advances only these engines without calling the base, and
 * Dispose releases them after the base dispose and empties the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Evtero;
using Plugin.Common.Slot.Slot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.MultiEngine
{
	internal class MultiEngineReelsGame : NewReelsGame
	{
		public readonly ReadOnlyCollection<IGameConfig> GameConfigs;
		readonly List<ReelEngine> _reelEngines = new List<ReelEngine>();

		public MultiEngineReelsGame(IList<IGameConfig> gameConfigs) : base(gameConfigs.Last())
		{
			GameConfigs = new ReadOnlyCollection<IGameConfig>(gameConfigs);
		}

		protected override void CreateGame(GameEnvironment environment)
		{
			base.CreateGame(environment);

			var multiEngineEnvironment = (MultiEngineMachineEnvironment) environment;
			
			foreach (var reelEngine in multiEngineEnvironment.MultiReelEngines.ReelEngines)
			{
				_reelEngines.Add(reelEngine);
			}
		}

		public override void Update(GameTime time)
		{
			foreach (var reelEngine in _reelEngines)
			{
				reelEngine.Update(time);
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				foreach (var reelEngine in _reelEngines)
				{
					reelEngine.DisposeIfNotNull();	
				}
				
				_reelEngines.Clear();
			}
		}
	}
}
