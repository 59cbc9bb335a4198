using System.Threading.Tasks;
using Evtero.Content;
using Evtero.Scene;
using Plugin.Common.Slot.Components.PopupsComponents;
using Plugin.Common.Slot.Slot;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Components.ProgressPanel
{
	/// <summary>
	/// A bonus played over the slot (a scatter pick or a progress prize). BonusId tells which
	/// minigame id of the spin result it answers; its picks go to the server as scatter requests.
	/// </summary>
	internal abstract class SlotBonus
	{
		protected readonly IEventAggregator _eventAggregator;

		protected IContentManager ContentManager;
		protected SceneBuilder SceneBuilder;
		protected IScatterGameRequestor MinigameRequestor;

		protected SlotBonus(IEventAggregator eventAggregator)
		{
			_eventAggregator = eventAggregator;
		}

		public int BonusId { get; private set; }

		public SlotBonus WithId(int bonusId)
		{
			BonusId = bonusId;
			return this;
		}

		public virtual void Load(LoadContext context)
		{
			ContentManager = context.ContentManager;
			SceneBuilder = context.SceneBuilder;
			MinigameRequestor = new ScatterGameRequestor(context.DoScatterRequestAsync);
		}

		public virtual void Initialize()
		{
		}

		public abstract Task<SlotBonusResult> Run(SpinResult spinResult);
	}
}
