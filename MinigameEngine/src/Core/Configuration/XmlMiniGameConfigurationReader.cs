/*
 * Builds a MiniGameConfiguration from an XML stream. Each round child of the root becomes a
 * RoundConfiguration in document order, and its component children are added in their own order.
 * Rounds and components are built with the same attribute helpers, so absent values fall back the
 * same way in both.
 */
using System;
using System.Globalization;
using System.IO;
using Evtero;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;

namespace MinigameEngine.Core.Configuration
{
	/// <summary>
	/// Reads a mini-game's config.xml:
	/// &lt;minigame&gt;&lt;round name="pick" type="Background" scene="bonus/round1.object"
	/// sceneAlign="Center" returns="Next" dimPercent="0.5"&gt;
	/// &lt;component name="items" type="Button" behaviour="Single" elementId="items"/&gt;
	/// &lt;linkedState Name="Win"&gt;...&lt;/linkedState&gt;&lt;/round&gt;...&lt;/minigame&gt;
	/// A round element is also its execute section. Absent attributes keep their defaults; an
	/// unknown enum name throws.
	/// </summary>
	public class XmlMiniGameConfigurationReader
	{
		private const string RoundElement = "round";
		private const string ComponentElement = "component";

		private readonly Stream _stream;

		public XmlMiniGameConfigurationReader(Stream stream)
		{
			_stream = stream;
		}

		public MiniGameConfiguration Read()
		{
			var result = new MiniGameConfiguration();
			using (var xml = Xml.Load(_stream))
			{
				foreach (var roundNode in xml.Root.Elements(RoundElement))
				{
					// ExecuteSection keeps the round node itself, so the round's script steps come
					// from the same element that lists its components.
					var round = new RoundConfiguration
					{
						Name = roundNode.Attribute("name"),
						Type = Parse(roundNode.Attribute("type"), RoundType.Background),
						Scene = roundNode.Attribute("scene"),
						SceneAlign = Parse(roundNode.Attribute("sceneAlign"), SceneAlign.Center),
						Returns = Parse(roundNode.Attribute("returns"), RoundReturn.Next),
						DimPercent = ParseDouble(roundNode.Attribute("dimPercent")),
						ExecuteSection = roundNode
					};
					foreach (var componentNode in roundNode.Elements(ComponentElement))
					{
						round.Components.Add(new ComponentConfiguration
						{
							Name = componentNode.Attribute("name"),
							Type = Parse(componentNode.Attribute("type"), ComponentType.Button),
							Behaviour = Parse(componentNode.Attribute("behaviour"), BehaviourType.Single),
							ElementId = componentNode.Attribute("elementId")
						});
					}
					result.Rounds.Add(round);
				}
			}
			return result;
		}

		/// <summary>
		/// Names match case-insensitively, so "center" gives SceneAlign.Center; Enum.Parse also
		/// accepts a numeric string such as "7", even when no member has that value.
		/// </summary>
		private static T Parse<T>(string value, T defaultValue) where T : struct
		{
			return string.IsNullOrEmpty(value) ? defaultValue : (T)Enum.Parse(typeof(T), value, true);
		}

		/// <summary>
		/// The invariant culture reads "0.5" as one half whatever the device locale is; absent or
		/// empty text gives 0.
		/// </summary>
		private static double ParseDouble(string value)
		{
			return string.IsNullOrEmpty(value) ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
		}
	}
}
