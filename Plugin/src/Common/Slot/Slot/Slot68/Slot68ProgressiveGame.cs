/*
 * Progressive bonus game that centres its scene after the base game creates it, using
 * CenterSceneFullPosition.
 */
using Evtero;
using Evtero.Content;

namespace Plugin.Common.Slot.Slot.Slot68
{
	public class Slot68ProgressiveGame : ProgressiveGame
	{
		public Slot68ProgressiveGame(int prizesQuantity) :
			base(prizesQuantity)
		{
		}

		public override void Create(Evtero.Scene.SceneBuilder sceneBuilder, IContentManager contentManager, string nameScene, double baseWin)
		{
			base.Create (sceneBuilder, contentManager, nameScene, baseWin);
			Utils.CenterSceneFullPosition(Scene,null);
		}		
	}
}
