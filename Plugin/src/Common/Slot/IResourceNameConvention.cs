namespace Plugin.Common.Slot
{
	/// <summary>
	/// Provides unified access to scene objects for slot machine
	/// </summary>
	public interface IResourceNameConvention
	{
        /// <summary>
        /// Both package names depend on the sub-game id, so each sub game has its own packages.
        /// </summary>
        string GetMachinePackageName(int subGameId);
        string GetCommonMachinePackageName(int subGameId);

        /// <summary>
        /// Gets freespins panel scene
        /// </summary>
        string FreespinsPanelSceneName { get; }

	    /// <summary>
        /// Gets scatter scene name
        /// </summary>
        string ScatterSceneName { get; }   
            
		/// <summary>
		/// Gets reels scene name
		/// </summary>
		string ReelsSceneName { get; }
        
		/// <summary>
		/// Gets root scene object name
		/// </summary>
		string RootSceneObjectName { get; }

		/// <summary>
		/// Gets icons scene name
		/// </summary>
		string IconsSceneName { get; }

		/// <summary>
		/// Gets static icon name pattern
		/// </summary>
		string StaticIconNamePattern { get; }
		/// <summary>
		/// Gets animated icon name pattern
		/// </summary>
		string AnimIconNamePattern { get; }

		/// <summary>
		/// Gets lines holder name
		/// </summary>
		string LinesHolderName { get; }
		/// <summary>
		/// Gets icons holder name
		/// </summary>
		string IconsHolderName { get; }
		/// <summary>
		/// Gets animated icons holder name
		/// </summary>
		string AnimIconHolderName { get; }
		/// <summary>
		/// Gets slot start holder name
		/// </summary>
		string SlotStartHolderName { get; }
		/// <summary>
		/// Gets slot end holder name
		/// </summary>
		string SlotEndHolderName { get; }
		/// <summary>
		/// Gets lines groups holder name
		/// </summary>
		string LinesWidthName { get; }

		/// <summary>
		/// Gets sound scene name
		/// </summary>
		string SoundSceneName { get; }

		/// <summary>
		/// Gets animation name
		/// </summary>
		string AnimationName { get; }

		/// <summary>
		/// Gets path to line metrics
		/// </summary>
		string LineFile { get; }
		/// <summary>
		/// File paths for frame-line data and reel bounds, read the same way as LineFile.
		/// </summary>
		string FrameLineFile { get; }
		string ReelBoundFileName { get; }

		/// <summary>
		/// Gets path to line texture
		/// </summary>
		string LineTexture { get; }
	}
}
