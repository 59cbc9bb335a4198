/*
 * Holds the reels engine settings and fills them from a JSON object: one static section, one
 * anticipation section and one SpinTypeConfig per spin kind. Load reads a section only when its
 * key is present, so absent sections keep their current values. Clone copies every section so the
 * copy can be changed on its own.
 */
namespace NewReelsEngine.Config
{
	using Newtonsoft.Json.Linq;

	public class ReelsEngineConfig
	{
		/// <summary>
		/// Each name's position is the index of its entry in spinTypesConfigs, which
		/// ReelsEngine.Start reads by the spin type's integer value.
		/// </summary>
		private static string[] SpinTypeNodeName = 
		{
			"regularSpin",
			"freeSpin",
			"turboSpin",
			"giftSpin"
		};
		
		public StaticConfig staticConfig;
		public AnticipationConfig anticipationConfig;
		
		public SpinTypeConfig[] spinTypesConfigs;
		
		public ReelsEngineConfig ()
		{
			staticConfig = new StaticConfig();
			anticipationConfig = new AnticipationConfig();
			
			spinTypesConfigs = new SpinTypeConfig[SpinTypeNodeName.Length];
			for (int i = 0; i < SpinTypeNodeName.Length; ++i)
			{
				spinTypesConfigs[i] = new SpinTypeConfig();
			}
		}
		
		/// <summary>
		/// Clone this instance.
		/// </summary>
		public ReelsEngineConfig Clone ()
		{
			ReelsEngineConfig clone = new ReelsEngineConfig();
			
			clone.staticConfig = staticConfig.Clone();
			clone.anticipationConfig = anticipationConfig.Clone();
			
			for (int i = 0; i < spinTypesConfigs.Length; ++i)
			{
				clone.spinTypesConfigs[i] = spinTypesConfigs[i].Clone();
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
			if (json["staticConfig"] != null)
			{
				staticConfig.Load(json["staticConfig"].Value<JObject>());
			}

			if (json["anticipationParameters"] != null)
			{
				anticipationConfig.Load(json["anticipationParameters"].Value<JObject>());
			}

			for (int i = 0; i < spinTypesConfigs.Length; ++i)
			{
				JToken spinType = json[SpinTypeNodeName[i]];

				if (spinType != null)
				{
					// SpinTypeConfig is a struct, so calling Load on the array element updates it
					// in place; loading a local copy would lose the changes.
					spinTypesConfigs[i].Load(json[SpinTypeNodeName[i]].Value<JObject>());
				}
			}
		}
	}
}
