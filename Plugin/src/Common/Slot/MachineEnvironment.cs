/*
 * Collects the services, scenes and state that slot components need from a LoadContext into one
 * object of readonly fields. The constructor also stores itself on context.GameEnvironment, so
 * code that holds the context can reach it afterwards. Three fields stay open for assignment after
 * construction.
 */
using System.Threading;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Plugin.Common.Slot.Common.Infra;
using Slots.Common;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot
{
	public class MachineEnvironment : GameEnvironment
	{
		/// <summary>
		/// The scene fields are copied by reference from the context. GameScene, SlotScene and
		/// SoundsScene come from three separate context entries.
		/// </summary>
		public readonly SceneObject GameScene;
		public readonly GameSession GameSession;
		public readonly BaseReelsGame ReelsGame;
		public readonly IGraphicsSlotParams SlotParams;
		public readonly ResponseWrapper ResponseWrapper;
		public readonly IContentManager ContentManager;
		public readonly SceneBuilder SceneBuilder;
		public readonly SceneObject SlotScene;
		public readonly Slot.LoadContext.ScatterGameRequestAsync DoScatterRequestAsync;
		public readonly IRequestFacade RequestFacade;
		public readonly GameService GameService;
		public readonly GameInfo GameInfo;
		public readonly PluginFeatures PluginFeatures;
		public readonly CancellationTokenSource CancellationTokenSource;
		public readonly TickableObject Tickable;
		public readonly SceneObject SoundsScene;
		public readonly SlotStateProvider SlotState;
		public readonly ISocialService SocialService;
		public readonly IGameConfig GameConfig;
		public readonly IKeyValueStorage Storage;
		public readonly IEventAggregator EventAggregator;

		/// <summary>
		/// Not set by the constructor; these stay null until assigned elsewhere.
		/// </summary>
		public AbstractCheatArea CheatArea;
		public Plugin.VideoSlot.GameFeatureManager BetManager;
		public SceneObject FooterScene;

		public MachineEnvironment(Slot.LoadContext context, ResponseConverter respConverter) : base(context.Game, respConverter)
		{
			GameScene = context.GameScene;
			GameSession = context.GameSession;
			ReelsGame = context.ReelsGame;
			SlotParams = context.SlotParams;
			ResponseWrapper = context.ResponseWrapper;
			ContentManager = context.ContentManager;
			SceneBuilder = context.SceneBuilder;
			SlotScene = context.Scene;
			DoScatterRequestAsync = context.DoScatterRequestAsync;
			RequestFacade = context.RequestFacade;
			GameService = context.GameService;
			GameInfo = context.GameInfo;
			PluginFeatures = context.PluginFeatures;
			CancellationTokenSource = context.CancellationTokenSource;
			Tickable = context.Tickable;
			SoundsScene = context.SoundsScene;
			SlotState = context.SlotState;
			SocialService = context.SocialService;
			Storage = context.Storage;
			// AnimationName is inherited from the base and taken from the slot params' resource
			// convention.
			AnimationName = SlotParams.ResourceConvention.AnimationName;
			// Read from ReelsGame rather than the context, so context.ReelsGame must already be
			// set.
			GameConfig = ReelsGame.GameConfig;
			EventAggregator = context.EventAggregator;
			// Done last, after every field is filled.
			context.GameEnvironment = this;
		}
	}
}
