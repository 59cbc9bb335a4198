/*
 * Holds the anticipation timings and the reel and icon tables, filled from a JSON object by Load
 * and copied by Clone. Load overlays only the keys that are present, so one instance can be loaded
 * from several objects in turn, with later keys winning. Because this is a struct, a plain
 * assignment copies the scalar fields but leaves both copies sharing the same arrays, so Clone
 * rebuilds every array before a copy is changed.
 */
namespace NewReelsEngine.Config
{
	using Newtonsoft.Json.Linq;
	
	/// <summary>
	/// Anticipation settings are shared by all spin types. Durations are in milliseconds.
	/// </summary>
	public struct AnticipationConfig
	{
		public bool spinStop;
		public int spinSpeed;
		public int bounceDuration;
		public int lastParticipatingBounceDuration;
		public int continueDurationAnticipating;
		public int continueDurationNotAnticipating;
		/// <summary>
		/// These are jagged arrays: Load gives each row the length of its own JSON array, so rows
		/// may differ in length, for example [[0,1],[2]].
		/// </summary>
		public int[][] anticipationReels;
		public int[][] additionalAnticipationIcons;
		public int[] anticipationIcons;
		public int[] anticipationMinIconsForWin;


		/// <summary>
		/// Deeps clone.
		/// </summary>
		/// <returns></returns>
		public AnticipationConfig Clone ()
		{
			// MemberwiseClone copies the arrays by reference, so each array is cloned again below.
			AnticipationConfig clone = (AnticipationConfig)this.MemberwiseClone();
			// These two arrays are cloned only when present, like the jagged arrays.
			clone.anticipationIcons = anticipationIcons != null ? (int[])(anticipationIcons.Clone()) : null;
			clone.anticipationMinIconsForWin = anticipationMinIconsForWin != null ? (int[])(anticipationMinIconsForWin.Clone()) : null;
			if (anticipationReels != null)
			{
				// Cloning the outer array alone would still share its rows, so each row is
				// replaced with its own copy; without the loop, writing
				// clone.anticipationReels[0][0] would also change the original.
				clone.anticipationReels = (int[][])(anticipationReels.Clone ());
				for(int i = 0; i < anticipationReels.Length; ++i)
				{
					clone.anticipationReels[i] = (int[])anticipationReels[i].Clone();
				}
			}
			if (additionalAnticipationIcons != null)
			{
				clone.additionalAnticipationIcons = (int[][])(additionalAnticipationIcons.Clone ());
				for(int i = 0; i < additionalAnticipationIcons.Length; ++i)
				{
					clone.additionalAnticipationIcons[i] = (int[])additionalAnticipationIcons[i].Clone();
				}
			}
			return clone;
		}

		/// <summary>
		/// The struct is changed in place, so calling Load on a copy, such as a value read from a
		/// property, leaves the source unchanged.
		/// </summary>
		public void Load (JObject json)
		{
			// Keys missing from the JSON keep their current values, so loading can layer over
			// defaults.
			spinStop = Utils.ReadBool(json, "spinStop", spinStop);
			spinSpeed = Utils.ReadInt(json, "spinSpeed", spinSpeed);
			bounceDuration = Utils.ReadInt(json, "bounceDuration", bounceDuration);
			lastParticipatingBounceDuration = Utils.ReadInt(json, "lastParticipatingBounceDuration", lastParticipatingBounceDuration);

			continueDurationAnticipating = Utils.ReadInt(json, "continueDurationAnticipating", continueDurationAnticipating);
			continueDurationNotAnticipating = Utils.ReadInt (json, "continueDurationNotAnticipating", continueDurationNotAnticipating);

			// A present key replaces the whole array; its elements are never merged.
			if (json ["anticipationReels"] != null)
			{
				JArray arr = json ["anticipationReels"].Value<JArray>();
				// An empty JSON array gives a zero-length array here, while an absent key keeps
				// the previous array, which may be null.
				anticipationReels = new int[arr.Count][];
				for (int i = 0; i < arr.Count; ++i)
				{
					JArray arr2 = arr[i].Value<JArray>();
					int[] ints = new int[arr2.Count];
					for (int j = 0; j < arr2.Count; ++j)
					{
						ints[j] = (int)arr2[j];
					}
					anticipationReels[i] = ints;
				}
			}
			if (json ["additionalAnticipationIcons"] != null)
			{
				JArray arr = json ["additionalAnticipationIcons"].Value<JArray>();
				additionalAnticipationIcons = new int[arr.Count][];
				for (int i = 0; i < arr.Count; ++i)
				{
					JArray arr2 = arr[i].Value<JArray>();
					int[] ints = new int[arr2.Count];
					for (int j = 0; j < arr2.Count; ++j)
					{
						ints[j] = (int)arr2[j];
					}
					additionalAnticipationIcons[i] = ints;
				}
			}
			if (json ["anticipationIcons"] != null)
			{
				JArray arr = json ["anticipationIcons"].Value<JArray>();
				anticipationIcons = new int[arr.Count];
				for (int i = 0; i < arr.Count; ++i)
				{
					anticipationIcons[i] = (int)arr[i];
				}
			}
			if (json ["anticipationMinIconsForWin"] != null)
			{
				JArray arr = json ["anticipationMinIconsForWin"].Value<JArray>();
				anticipationMinIconsForWin = new int[arr.Count];
				for (int i = 0; i < arr.Count; ++i)
				{
					anticipationMinIconsForWin[i] = (int)arr[i];
				}
			}
		}

	}
}
