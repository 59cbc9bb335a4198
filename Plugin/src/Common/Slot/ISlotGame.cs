/*
 * Slot game contracts. Enums give the slot and footer kinds. A factory checks for and creates slot
 * games by game sub type. A graphics parameter set supplies grid size, special icon lists, the
 * naming convention and builders for the line model, icon enumerator and reel config. The game
 * object initializes and hands out its preloader.
 */
using System;
using BrivaRix.Common;
using System.Collections.Generic;
using ReelsEngine.BaseGame.Config;
using Plugin.Common.Slot.Components;
using ReelsEngine;
using ReelsEngine.Lines;
using Evtero.Scene;
using Evtero.Content;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.SlotBehavior;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using Plugin.Common.Slot;
using Slots.Common;
using Slots.Common.Plugin;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common.Lobby.Model.Games;

namespace Plugin.Common.Slot
{
	/// <summary>
	/// Regular is 0, so an unset SlotType reads as Regular; the other values are 2 and 16.
	/// </summary>
	public enum SlotType
	{
		/// <summary>
		/// Regular slot game
		/// </summary>
		Regular,
		/// <summary>
		/// Block spans across the columns of the reel
		/// </summary>
		ExpandingWild = 2,
		/// <summary>
		/// SlotGame supports double game feature
		/// </summary>
		Double = 16,
	}

	/// <summary>
	/// As with SlotType, Regular is 0 and therefore the default, while Custom sits apart at 1024.
	/// </summary>
	public enum FooterType
	{
	    Regular = 0,
	    WithMultiPlayer = 2,
	    WithDouble = 4,
	    Custom = 1024,
	}

    /// <summary>
    /// Callers can ask ContainsSlotGame before calling CreateSlotGame for the same game sub type.
    /// </summary>
    public interface ISlotGameFactory : IPluginFactory
    {
        IAbstractSlotGame CreateSlotGame(GameSubType gameInfo, IRequestFacade requestFacade, IHierarchicContentManager contentManager);
        bool ContainsSlotGame(GameSubType gameInfo);
    }

	public interface IGraphicsSlotParams
	{
		int SlotRows { get; }
		int SlotColumns { get; }

		List<IconDescr> WildIcons { get; set; }
		List<IconDescr> LongIcons { get; set; }
		List<Symbol> SuperSymbols { get; set; }
		List<IconDescr> BonusIcons { get; set; }
		List<IconDescr> ScatterIcons { get; set; }

		/// <summary>
		/// Gets type of slot machine
		/// </summary>
		SlotType SlotType { get; }
		/// <summary>
		/// Gets footer type of slot machine
		/// </summary>
		FooterType FooterType { get; }
		ScatterType ScatterType { get; }
		IResourceNameConvention  ResourceConvention { get; }

		SlotBehaviorDescriptionProvider BehaviorDescriptionProvider { get; }
		
		ILineModel CreateLineModel(SceneObject scene, IContentManager contentManager);
		IIconEnumerator CreateIconEnumerator();
		IWildEnumerator WildEnumerator { get; set; }
		IReelsConfig CreateReelConfig(SceneObject so);               

		void ValidateStartGameResponse(StartGameResponse gameResp, IGameConfig gameConfig);
	}

	/// <summary>
	/// Offers both a blocking Initialize and a cancellable InitializeAsync, and GetPreloader
	/// returns the game's preloader.
	/// </summary>
	public interface IAbstractSlotGame
	{		    
		void Initialize();
		Task InitializeAsync(CancellationToken cancellationToken);

		Preloader GetPreloader();
	}	
}
