/*
 * Supplies the fixed names used to locate a machine's resources. Package names are built from
 * subGameId. Scene, holder, pattern and file names are constant paths. IconsSceneName and
 * SoundSceneName are virtual so a subclass can redirect them.
 */
namespace Plugin.Common.Slot
{
	public class DefaultResourceNameConvention : IResourceNameConvention
	{
		public string GetMachinePackageName(int subGameId)
		{
			// subGameId 42 gives "game42".
			return "game" + subGameId;
		}

		public string GetCommonMachinePackageName(int subGameId)
		{
			// subGameId 42 gives "game42_common".
			return "game" + subGameId + "_common";
		}

		public string FreespinsPanelSceneName 
		{
			get { return "slot/freespinsPanel.object"; }
		}

		public string ScatterSceneName 
		{
			get { return "slot_addition/scatter.object"; }
		}

		public string ReelsSceneName 
		{
			get { return "slot/scene.object"; }
		}

		public string RootSceneObjectName 
		{
			get { return "root"; }
		}

		public virtual string IconsSceneName 
		{ 
			get { return "slot/icons.object"; }
		}

		/// <summary>
		/// Prefixes for icon object names; the static pattern and the animated pattern differ only
		/// in this prefix.
		/// </summary>
		public string StaticIconNamePattern 
		{
			get { return "icon_"; }
		}
		public string AnimIconNamePattern 
		{
			get { return "anim_"; }
		}
		public string LinesHolderName 
		{
			get { return "lines_holder"; }
		}
		public string IconsHolderName 
		{
			get { return "icons_holder"; }
		}
		public string AnimIconHolderName 
		{
			get { return "anim_icons_holder"; }
		}
		public string SlotStartHolderName 
		{
			get { return "slot_start"; }
		}

		public string SlotEndHolderName 
		{
			get { return "slot_end"; }
		}

		public string LinesWidthName 
		{
			get { return "line_width"; }
		}

		public virtual string SoundSceneName 
		{
			get { return "slot/sounds.object"; }
		}

		public string AnimationName
		{
			get { return ""; }
		}

		/// <summary>
		/// Line geometry sheet. It is kept apart from the symbol bounds in FrameLineFile and the
		/// reel bounds in ReelBoundFileName.
		/// </summary>
		public string LineFile 
		{
			get { return "slot/polylineSheet.json"; }
		}

		public string FrameLineFile 
		{
			get { return "slot/symbolsBounds.json"; }
		}

		public string LineTexture 
		{
			get { return "slot/newLine.png"; }
		}

		public string ReelBoundFileName 
		{
			get { return "slot/reelsBounds.json"; }
		}
	}
}
