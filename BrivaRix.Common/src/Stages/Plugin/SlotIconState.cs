/*
 * Base for slot icon click behaviour: subclasses implement OnClick and may set NeedRunGame, while
 * Available passes the availability check to the shared plugins manager.
 */
using Slots.Common.Lobby.Model.Games;
using System.Threading.Tasks;
using BrivaRix.Common.Managers.Plugins;

namespace BrivaRix.Common.Stages.Plugin
{
	public abstract class SlotIconState 
	{
		public bool NeedRunGame{get; protected set;}
		
		public abstract Task OnClick(GameSubType gameInfo);
		protected IPluginsManager _pluginsManager{get;private set;}
		protected SlotIconState(IPluginsManager pluginsManager)
		{
			_pluginsManager = pluginsManager;
		}

		protected bool Available(GameSubType gameInfo)
		{
			return _pluginsManager.IsAvaiable(gameInfo);
		}
	}
}
