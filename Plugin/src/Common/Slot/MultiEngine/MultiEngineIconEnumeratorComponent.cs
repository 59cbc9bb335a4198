/*
 * Feeds each engine's icon enumerator with its own spin strips and starting window.
 * ProcessEnvironment caches the environment's per-engine collections and allocates one reel set
 * array per spin mode before calling the base. PrepareReels fills regular, free and gift strips
 * per engine. PrepareEnumerator gives every enumerator the regular strips and an initial window,
 * and the free-spin start and stop hooks switch all enumerators to the matching strip set at once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Exceptions;

namespace Plugin.Common.Slot.MultiEngine
{
	internal class MultiEngineIconEnumeratorComponent : GameConfigIconEnumeratorComponent
	{
		private List<List<int>>[] _multiRegularSpinReels;
		private List<List<int>>[] _multiFreeSpinReels;
		private List<List<int>>[] _multiGiftSpinReels;
		private MultiEngineResponseHolder _responseHolder;
		private ReadOnlyCollection<MultiEngineReelMapping> _reelMappings; 
		private ReadOnlyCollection<IGameConfig> _gameConfigs;
		private ReadOnlyCollection<IIconEnumerator> _iconEnumerators;
		private int _enginesCount;
		private IConfigReelsPreparer _multiConfigReelsPreparer;
		private MultiEngineSlotParams _multiSlotParams;

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			var multiEnvironment = (MultiEngineMachineEnvironment) environment;
			_responseHolder = multiEnvironment.MultiResponseHolder;
			_reelMappings = multiEnvironment.ReelMappings;
			_gameConfigs = multiEnvironment.MultiGameConfigs;
			_enginesCount = multiEnvironment.EnginesCount;
			_iconEnumerators = multiEnvironment.MultiSlotParams.MultIconEnumerators;
			_multiSlotParams = multiEnvironment.MultiSlotParams;

			_multiRegularSpinReels = new List<List<int>>[_enginesCount];
			_multiFreeSpinReels = new List<List<int>>[_enginesCount];
			_multiGiftSpinReels = new List<List<int>>[_enginesCount];
			_multiConfigReelsPreparer = new ShiftIconsConfigReelsPreparer();

			base.ProcessEnvironment(environment);
		}

		protected override void PrepareReels()
		{
			for (int i = 0; i < _enginesCount; i++)
			{
				var gameConfig = _gameConfigs[i];
				// Each mode falls back when its config has no strips: regular uses static, while
				// free and gift try regular and then static; ShiftIconsConfigReelsPreparer shapes
				// them with that engine's slot params.
				_multiRegularSpinReels[i] = _multiConfigReelsPreparer.PrepareReels(gameConfig.RegularSpinConfig.SpinedReels
					?? gameConfig.StaticConfig.SpinedReels, _multiSlotParams.Params[i]);
				_multiFreeSpinReels[i] = _multiConfigReelsPreparer.PrepareReels(gameConfig.FreeSpinConfig.SpinedReels
					?? gameConfig.RegularSpinConfig.SpinedReels ?? gameConfig.StaticConfig.SpinedReels, _multiSlotParams.Params[i]);
				_multiGiftSpinReels[i] = _multiConfigReelsPreparer.PrepareReels(gameConfig.GiftSpinConfig.SpinedReels
					?? gameConfig.RegularSpinConfig.SpinedReels ?? gameConfig.StaticConfig.SpinedReels, _multiSlotParams.Params[i]);
			}
		}

		protected override void PrepareEnumerator()
		{
			var environment = (MultiEngineMachineEnvironment) MachineEnvironment;

			// The full initial field is converted once and shared by every engine's mapping.
			var lineReels = ReelsProbe.ToLineReel(GetInitialReels);

			for (int i = 0; i < environment.EnginesCount; i++)
			{
				var mapping = _reelMappings[i];

				_iconEnumerators[i].SetSpinedReels(_multiRegularSpinReels[i]);

				// The flag goes into the shared holder, which MultiEngineReelEngineComponent reads
				// to set each engine's starting Active state.
				_responseHolder.IsActiveEngines[i] = mapping.IsActive(lineReels);

				// An active engine gets its window of the field, converted again with ToLineReel;
				// an inactive one gets CreateFakeInitialReels, sized by the mapping's width and
				// height.
				_iconEnumerators[i].SetInitialReels(_responseHolder.IsActiveEngines[i]
					? ReelsProbe.ToLineReel(mapping.ExtractSubViewReels(lineReels)) :
						CreateFakeInitialReels(i, mapping.Bounds.Width, mapping.Bounds.Height));
			}
		}

		/// <summary>
		/// Leaving free spins restores the regular strips on every engine.
		/// </summary>
		protected override void OnStopFreeSpins(SpinResponse spinResponse)
		{
			SetSpinnedReels(_multiRegularSpinReels);
		}

		protected override void OnStartGiftFreeSpins(SpinResponse spinResponse)
		{
			SetSpinnedReels(_multiGiftSpinReels);
		}

		protected override void OnStartGeneralFreeSpins(SpinResponse spinResponse)
		{
			SetSpinnedReels(_multiFreeSpinReels);
		}

		void SetSpinnedReels(List<List<int>>[] spinedReels)
		{
			for (int i = 0; i < _enginesCount; i++)
			{
				_iconEnumerators[i].SetSpinedReels(spinedReels[i]);
			}
		}
		
		/// <summary>
		/// The default returns an empty list and ignores its sizes; subclasses can supply a filled
		/// window for engines inactive at start.
		/// </summary>
		protected virtual List<List<int>> CreateFakeInitialReels(int index, int reelCount, int lineCount)
		{
			return new List<List<int>>();
		}
	}
}
