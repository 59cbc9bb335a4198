/*
 * Holds one process-wide set of name conventions and switches it by game sub type. Both families
 * are built once in static fields and shared, and Update only repoints the public properties, so
 * switching makes no new objects. Until Update runs, the five convention properties are null while
 * IsRenvatra is false, so callers must call Update before reading them. GetDefaultIconConvention
 * is the one member that builds a fresh object on each call, and it picks the icon convention
 * class from the current IsRenvatra.
 */
using System.Collections.Generic;
using Plugin.Common.Slot;
using ReelsEngine;
using Plugin.Common.NameConventions.ValvoRix;
using Plugin.Common.NameConventions.Renvatra;

namespace Plugin.Common.NameConventions
{
	public static class NameConvention
	{
		/// <summary>
		/// These sub types select the Sm family. For example, 70 picks it, while 68 or 72 fall to
		/// the Cc family.
		/// </summary>
		private static readonly List<int> _slototmaniaGames = new List<int> { 69, 70, 71 };
		public static bool IsRenvatra { get; private set; }

		private static readonly ISlotNameConvention _ccSlotNameConvention = new CcSlotNameConvention();
		private static readonly IPaytableNameConvention _ccPaytableNameConvention = new CcPaytableNameConvention();
		private static readonly IEndFreeSpinsPopupNameConvention _ccEndFreeSpinsPopupNameConvention = new CcEndFreeSpinsPopupNameConvention();
		private static readonly IStartFreeSpinsPopupNameConvention _ccStartFreeSpinsPopupNameConvention = new CcStartFreeSpinsPopupNameConvention();
		private static readonly ISoundsNameConvention _ccSoundsNameConvention = new CcSoundsNameConvention();

		private static readonly ISlotNameConvention _smSlotNameConvention = new SmSlotNameConvention();
		private static readonly IPaytableNameConvention _smPaytableNameConvention = new SmPaytableNameConvention();
		private static readonly IEndFreeSpinsPopupNameConvention _smEndFreeSpinsPopupNameConvention = new SmEndFreeSpinsPopupNameConvention();
		private static readonly IStartFreeSpinsPopupNameConvention _smStartFreeSpinsPopupNameConvention = new SmStartFreeSpinsPopupNameConvention();
		private static readonly ISoundsNameConvention _smSoundsNameConvention = new SmSoundsNameConvention();

		/// <summary>
		/// These properties have private setters and are assigned only in Update, so outside code
		/// sees whichever family the last call chose.
		/// </summary>
		public static IPaytableNameConvention Paytable { get; private set; }
		public static ISlotNameConvention Slot { get; private set; }
		public static IEndFreeSpinsPopupNameConvention EndFreeSpinsPopup { get; private set; }
		public static IStartFreeSpinsPopupNameConvention StartFreeSpinsPopup { get; private set; }
		public static ISoundsNameConvention Sounds { get; private set; }

		/// <summary>
		/// All five conventions and IsRenvatra are switched together so they always belong to the
		/// same family.
		/// </summary>
		public static void Update(int gameSubType)
		{
			// List membership is the only test: any sub type not in the list, including zero or
			// negative values, takes the Cc branch.
			if (_slototmaniaGames.Contains(gameSubType))
			{
				IsRenvatra = true;
				Paytable = _smPaytableNameConvention;
				Slot = _smSlotNameConvention;
				EndFreeSpinsPopup = _smEndFreeSpinsPopupNameConvention;
				StartFreeSpinsPopup = _smStartFreeSpinsPopupNameConvention;
				Sounds = _smSoundsNameConvention;
			}
			else
			{
				IsRenvatra = false;
				Paytable = _ccPaytableNameConvention;
				Slot = _ccSlotNameConvention;
				EndFreeSpinsPopup = _ccEndFreeSpinsPopupNameConvention;
				StartFreeSpinsPopup = _ccStartFreeSpinsPopupNameConvention;
				Sounds = _ccSoundsNameConvention;
			}
		}

		/// <summary>
		/// Reads IsRenvatra, so calling this before Update gives the Cc icon convention.
		/// </summary>
		public static IIconNameConvention GetDefaultIconConvention(IGraphicsSlotParams slotParams)
		{
			// Both icon conventions take the same two patterns from the slot params. Only the
			// class that turns an index into a name differs.
			var resourceConvention = slotParams.ResourceConvention;
			return IsRenvatra 
				? new SmIconModelNameConvetion(resourceConvention.StaticIconNamePattern, resourceConvention.AnimIconNamePattern) 
				: new DefaultIconNameConvention(resourceConvention.StaticIconNamePattern, resourceConvention.AnimIconNamePattern);
		}
	}
}
