/*
 * Plan builder that also counts any reel showing icon id 14, and hands every cell whose icon id is
 * 16 or more to the engine's SubstituteEntity.
 */
using Evtero;
using Evtero.Actions;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Plugin.Common.Slot.ReelEngineExtentions;

namespace ReelsEngine.BaseGame
{
	internal class Slot52ActionPlanBuilder : BaseActionPlanBuilder
	{
		public Slot52ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, System.Collections.Generic.IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, System.Collections.Generic.List<ReelsEngine.IconDescr> wildIcons, ReelsEngine.IWildEnumerator wildEnumerator)
			: base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
		{
		}

		protected override bool ContainsReel(System.Collections.Generic.List<BaseGame.ReelNetAPI.Line> winLines, System.Collections.Generic.List<System.Collections.Generic.List<int>> viewReels, int reel, System.Collections.Generic.List<int> wildIndxes)
		{
			// The base answer is computed first but returned only when the reel shows no icon 14;
			// a single 14 makes the reel count regardless.
			bool baseAnswer = base.ContainsReel(winLines, viewReels, reel, wildIndxes);

			for (int i = 0; i < viewReels[reel].Count; i++)
				if (viewReels[reel][i] == 14)
					return true;

			return baseAnswer;
		}

		protected override void StartAdditionalWildAnimation(System.Collections.Generic.List<System.Collections.Generic.List<int>> viewReels)
		{
			// Scans every reel and row; each cell with id 16 or above goes to SubstituteEntity
			// with its current id and 25, and lower ids are left alone.
			for (int reel = 0; reel < viewReels.Count; reel++)
			{
				for (int line = 0; line < viewReels[reel].Count; line++)
				{
					var symbol = viewReels[reel][line];
					
					if (symbol >= 16)
					{
						engine.SubstituteEntity(reel, line, symbol, 25);
					}
				}
			}
		}
	}
}
