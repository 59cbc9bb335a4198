/*
 * Describes how the reels spin, stop and show wins for one spin kind, and reads those values from
 * JSON. Load is layered: a key that is absent keeps the field's current value, so calling it on a
 * struct that already holds defaults overrides only what the JSON names. Clone gives a copy with
 * its own non-null arrays, so editing one copy's reels, directions or superSymbolsReels does not
 * show in the other. Durations are stored in milliseconds, and Reel converts them to seconds.
 */
namespace NewReelsEngine.Config
{
	using Newtonsoft.Json.Linq;
	
	public struct SpinTypeConfig
	{
		/// <summary>
		/// Optional per-reel icon strips; when set, ReelsEngine.GetReelConfig returns these instead
		/// of the static strips.
		/// </summary>
		public int[][] reels;
		
		public bool spinStop;
		
		public int spinSpeed;
		
		/// <summary>
		/// Holds one entry per reel, multiplied into that reel's start speed, so a negative value
		/// spins the reel the other way.
		/// </summary>
		public int[] directions;

		public int accelerationDuration;
		public int spinStartDelay;
		public int spinStopDelay;
		public int startSwingDuration;
		public int continueDuration;
		public int bounceDuration;
		public int bounceIconsNumber;
		
		public float destinationMultiplier;
		public float durationRatio;
		
		// Wins
		public int noWinDelay;
		public int linkeBlink;
		public float blinkDuration;
		public int[] superSymbolsReels;

		/// <summary>
		/// Deeps clone.
		/// </summary>
		/// <returns></returns>
		public SpinTypeConfig Clone ()
		{
			// The shallow copy shares arrays; each non-null array is cloned.
			SpinTypeConfig clone = (SpinTypeConfig)this.MemberwiseClone();
			
			if (directions != null)
			{
				clone.directions = (int[])(directions.Clone ());
			}
			
			if (superSymbolsReels != null)
			{
				clone.superSymbolsReels = (int[])(superSymbolsReels.Clone());
			}
			
			if (reels != null)
			{
				// Cloning the outer array copies only the row references, so each row is cloned
				// too.
				clone.reels = (int[][])(reels.Clone ());
				
				for(int i = 0; i < reels.Length; ++i)
				{
					clone.reels[i] = (int[])reels[i].Clone();
				}
			}
			
			return clone;
		}
		
		/// <summary>
		/// Loads the config.
		/// </summary>
		/// <param name='json'>
		/// Json.
		/// </param>
		public void Load (JObject json)
		{
			spinStop = Utils.ReadBool(json, "spinStop", spinStop);
			spinSpeed = Utils.ReadInt(json, "spinSpeed", spinSpeed);
			destinationMultiplier = Utils.ReadFloat(json, "destinationMultiplier", destinationMultiplier);
			durationRatio = Utils.ReadFloat(json, "durationRatio", durationRatio);
			
			if (json["reels"] != null)
			{
				var arr = json["reels"].Value<JArray>();
				reels = new int[arr.Count][];
				for (int i = 0; i < arr.Count; ++i)
				{
					var arr2 = (JArray)arr[i];
					var ints = new int[arr2.Count];
					for (int j = 0; j < arr2.Count; ++j)
					{
						ints[j] = (int)arr2[j];
					}
					reels[i] = ints;
				}
			}

			// Timing values live in a nested spinDuration object; without it, all seven keep their
			// current values.
			if (json["spinDuration"] != null)
			{
				JObject spinDuration = json["spinDuration"].Value<JObject>();
				accelerationDuration = Utils.ReadInt(spinDuration, "accelerationDuration", accelerationDuration);
				spinStartDelay = Utils.ReadInt(spinDuration, "spinStartDelay", spinStartDelay);
				spinStopDelay = Utils.ReadInt(spinDuration, "spinStopDelay", spinStopDelay);
				startSwingDuration = Utils.ReadInt(spinDuration, "startSwingDuration", startSwingDuration);	
				continueDuration = Utils.ReadInt(spinDuration, "continueDuration", continueDuration);
				bounceDuration = Utils.ReadInt(spinDuration, "bounceDuration", bounceDuration);
				bounceIconsNumber = Utils.ReadInt(spinDuration, "bounceIconsNumber", bounceIconsNumber);
			}

			if (json["directions"] != null)
			{
				var arr = json["directions"].Value<JArray>();
				directions = new int[arr.Count];
				for (int i = 0; i < arr.Count; ++i)
				{
					directions[i] = (int)arr[i];
				}
			}

			if (json ["superSymbolsReels"] != null)
			{
				var arr = json ["superSymbolsReels"].Value<JArray>();
				superSymbolsReels = new int[arr.Count];
				for (int i = 0; i < arr.Count; ++i)
				{
					superSymbolsReels[i] = (int)arr[i];
				}
			}

			if (json ["wins"] != null)
			{
				JObject wins = json ["wins"].Value<JObject>();
				// The JSON key is noWin, not noWinDelay, and a negative value such as -200 becomes
				// 0.
				noWinDelay = Utils.ReadInt(wins, "noWin", noWinDelay);
				noWinDelay = noWinDelay < 0 ? 0 : noWinDelay;
				
				linkeBlink = Utils.ReadInt(wins, "linkeBlink", linkeBlink);
				blinkDuration = Utils.ReadFloat(wins, "blinkDuration", blinkDuration);
			}
		}
	}
}
