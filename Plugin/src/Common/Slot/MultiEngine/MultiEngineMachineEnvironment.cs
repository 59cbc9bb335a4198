/*
 * The constructor fixes the engine count, per-set game configs, slot params, reel mappings and
 * response holder. The other public fields start unset, and the multi-engine components fill them
 * as they process the environment, for example MultiIconRenderObjects and MultiIconModels. A
 * component that reads one of these fields needs the component that writes it to have run first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Plugin.Common.Slot.Slot;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;
using Slots.Common.Exceptions;

namespace Plugin.Common.Slot.MultiEngine
{
	/// <summary>
	/// Shared state for a field that holds several reel sets. Every per-set collection is indexed
	/// by engine number, from 0 to EnginesCount - 1.
	/// </summary>
	internal class MultiEngineMachineEnvironment : MachineEnvironment
	{
		public readonly int EnginesCount;
		public readonly MultiEngineResponseHolder MultiResponseHolder;
		public readonly ReadOnlyCollection<IGameConfig> MultiGameConfigs;
		public readonly MultiEngineSlotParams MultiSlotParams;
		public readonly ReadOnlyCollection<MultiEngineReelMapping> ReelMappings;
		/// <summary>
		/// These fields are not readonly because components assign them after construction.
		/// </summary>
		public ReadOnlyCollection<IReelsConfig> MultiReelsConfigs;
		public ReadOnlyCollection<IIconEnumerator> MultIconEnumerators;
		public List<IReelsIconsObject> MultiAnimIconRenderObjects;
		public List<IReelsIconsObject> MultiIconRenderObjects;
		public ReadOnlyCollection<IIconModel> MultiIconModels;
		public MultiReelEngines MultiReelEngines;
		public List<IReelsLinesObject> MultiLinesRenderObjects;
		public IList<IReelAnimationActivator>[] MultiAnticipatorActivators;

		public MultiEngineMachineEnvironment(LoadContext context, ResponseConverter respConverter, 
			ReadOnlyCollection<IGameConfig> gameConfigs) : base(context, respConverter)
		{
			MultiGameConfigs = gameConfigs;
			// SlotParams must be MultiEngineSlotParams; the next line dereferences the cast
			// result.
			MultiSlotParams = SlotParams as MultiEngineSlotParams;
			// ReadOnlyCollection wraps the params' list without copying it, so both see the same
			// mappings.
			ReelMappings = new ReadOnlyCollection<MultiEngineReelMapping>(MultiSlotParams.ReelMappings);
			EnginesCount = MultiSlotParams.Params.Count;
			// The holder is sized by EnginesCount, so its per-engine entries line up with
			// ReelMappings and Params.
			MultiResponseHolder = new MultiEngineResponseHolder(EnginesCount);
		}
	}
}
