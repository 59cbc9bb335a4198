/*
 * Holds the fixed reel layout and reads it from JSON: the icon strip of each reel, the reel
 * heights and the frame rates. Load keeps current values for absent keys, and Clone copies the
 * strips and heights into new arrays.
 */
namespace NewReelsEngine.Config
{
	using Newtonsoft.Json.Linq;

	public struct StaticConfig
	{
		/// <summary>
		/// Holds one icon strip per reel; ReelsEngine creates one Reel per row and uses the row's
		/// length as that reel's icon count.
		/// </summary>
		public int[][] reels;
		public int frameRate;
		public int spinFrameRate;
		public int[] reelsHeight;
		
		/// <summary>
		/// Deeps clone.
		/// </summary>
		/// <returns></returns>
		public StaticConfig Clone ()
		{
			StaticConfig clone = (StaticConfig)this.MemberwiseClone ();
			
			//reels
			if (reels != null)
			{
				clone.reels = (int[][])(reels.Clone ());
				for(int i = 0; i < reels.Length; ++i)
				{
					clone.reels[i] = (int[])reels[i].Clone();
				}
			}
			
			//reelsHeight
			if (reelsHeight != null)
				clone.reelsHeight = (int[])reelsHeight.Clone();
			
			return clone;
		}

		public void Load(JObject json)
		{
			if (json["reels"] != null)
			{
				var arr = json["reels"].Value<JArray>();
				reels = new int[arr.Count][];
				for (int i = 0; i < arr.Count; ++i)
				{
					var arr2 = arr[i].Value<JArray>();
					var ints = new int[arr2.Count];
					for (int j = 0; j < arr2.Count; ++j)
					{
						ints[j] = (int)arr2[j];
					}
					reels[i] = ints;
				}
			}
			if (json["reelsHeight"] != null)
			{
				var arr = json["reelsHeight"].Value<JArray>();
				reelsHeight = new int[arr.Count];
				for (int i = 0; i < arr.Count; ++i)
				{
					reelsHeight[i] = (int)arr[i];
				}
			}
			frameRate = Utils.ReadInt(json, "frameRate", frameRate);
			// The JSON key is spinFramerate, with a lower-case r.
			spinFrameRate = Utils.ReadInt(json, "spinFramerate", spinFrameRate);
		}
	}
}
