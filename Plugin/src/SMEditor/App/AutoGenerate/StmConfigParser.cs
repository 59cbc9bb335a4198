/*
 * Converts between XML and linked-state execution data. Load reads each linkedState element as a
 * named list of parallel groups, each holding ExecuteContainer entries, and marks the first entry
 * of every non-empty group as initial. Save writes the data back as linkedState, paralleldata and
 * data elements. Wherever an entry carries an initial value, Save writes a numbered "{n}"
 * placeholder in the paired attribute instead of the entry's own value. The numbering comes from
 * one static counter that restarts for each linked state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;

namespace SMEditor.App.AutoGenerate
{
	public static class StmConfigParser
	{
		#region Const attribute names
		private const string LinkedState = "linkedState";
		private const string LinkedNameAttribute = "Name";
		private const string DataElement = "data";
		private const string ExecuteElementTypeAttribute = "type";
		private const string ParallelElement = "paralleldata";
		private const string EventIdAttribute = "eventId";
		private const string ElementIdAttribute = "elementId";
		private const string InitialEventIdAttribute = "initialEventId";
		private const string InitialElementIdAttribute = "initialElementId";
		private const string LoopAttribute = "loop";
		private const string ActionNameAttribute = "name";
		private const string DurationAttribute = "duration";
		private const string PropertyNameAttribute = "propertyName";
		private const string InitialPropertyNameAttribute = "initialPropertyName";
		private const string PropertyValueAttribute = "propertyValue";
		#endregion

		/// <summary>
		/// Shared across Save calls and reset per key, so placeholders within one linked state run
		/// {0}, {1}, ... across all its groups.
		/// </summary>
		private static int _formatIndex;

		public static Dictionary<string, List<ExecuteContainerList>> Load(XmlNode root)
		{
			var result = new Dictionary<string, List<ExecuteContainerList>>();
			foreach (XmlNode linkedStateElement in root.Elements(LinkedState))
			{
				string name = linkedStateElement.Attribute(LinkedNameAttribute);
				var containers = new List<ExecuteContainerList>();

				// Any child element is treated as a group, and any grandchild as an entry; element
				// names below linkedState are not checked.
				foreach (XmlNode parallelElement in linkedStateElement.Elements())
				{
					var container = new ExecuteContainerList();
					foreach (XmlNode executeElement in parallelElement.Elements())
					{
						var executeType = GetAttributeAsString(executeElement, ExecuteElementTypeAttribute);
						// A missing or empty type defaults to ExecuteType.State. Otherwise
						// Enum.Parse needs an exact member name and throws on any other text.
						var executeContainer = new ExecuteContainer(
							 string.IsNullOrEmpty(executeType) ? ExecuteType.State : (ExecuteType)Enum.Parse(typeof(ExecuteType), executeType))
						{
							EventId = executeElement.Attribute(EventIdAttribute),
							InitialStateName = executeElement.Attribute(InitialEventIdAttribute),
							InitialElementId = executeElement.Attribute(InitialElementIdAttribute),
							ElementId = executeElement.Attribute(ElementIdAttribute),
							Loop = executeElement.Attribute(LoopAttribute) != null,
							ActionName = executeElement.Attribute(ActionNameAttribute),
							PropertyName = executeElement.Attribute(PropertyNameAttribute),
							InitialPropertyName = executeElement.Attribute(InitialPropertyNameAttribute),
							PropertyValue = executeElement.Attribute(PropertyValueAttribute)
						};
						var duration = executeElement.Attribute(DurationAttribute);
						if (!string.IsNullOrEmpty(duration))
						{
							// Convert.ToInt32 throws on non-numeric text.
							executeContainer.ActionDuration = Convert.ToInt32(duration);
						}
						container.Add(executeContainer);
					}
					// Empty groups are dropped; only the first entry of each kept group is marked
					// initial.
					if (container.Any())
					{
						container.First().IsInitial = true;
						containers.Add(container);
					}
				}
				// Dictionary.Add throws if two linkedState elements share a name.
				result.Add(name, containers);
			}
			return result;
		}

		public static IEnumerable<XmlNode> Save(Dictionary<string, List<List<ExecuteContainer>>> data)
		{
			var result = new List<XmlNode>();

			foreach (var key in data.Keys)
			{
				_formatIndex = 0;
				var linkedStateElement = new XmlNode(LinkedState);
				linkedStateElement.AddAtrribute(LinkedNameAttribute, key);
				foreach (var executions in data[key])
				{
					XmlNode parallelElement = new XmlNode(ParallelElement);
					foreach (var execution in executions)
					{
						// Inserting at the current child count appends, so entries and groups keep
						// their list order.
						parallelElement.InsertChild(Save(execution), (uint)parallelElement.Elements().Count());
					}
					linkedStateElement.InsertChild(parallelElement, (uint)linkedStateElement.Elements().Count());
				}
				result.Add(linkedStateElement);
			}
			return result;
		}

		private static XmlNode Save(ExecuteContainer container)
		{
			XmlNode executeElement = new XmlNode(DataElement);
			AddAtrribute(executeElement, ExecuteElementTypeAttribute, container.Type);
			// Placeholders are numbered in the order eventId, propertyName, propertyValue,
			// elementId. For example, an entry with InitialStateName and InitialElementId set and
			// PropertyName "x" gets eventId "{0}", propertyName "x", propertyValue "{1}" and
			// elementId "{2}"; the next entry continues at "{3}".
			executeElement.AddAtrribute(EventIdAttribute, string.IsNullOrEmpty(container.InitialStateName) ? container.EventId : CreateFormat(_formatIndex++));
			executeElement.AddAtrribute(InitialEventIdAttribute, container.InitialStateName);
			executeElement.AddAtrribute(PropertyNameAttribute, string.IsNullOrEmpty(container.InitialPropertyName) ? container.PropertyName : CreateFormat(_formatIndex++));
			executeElement.AddAtrribute(InitialPropertyNameAttribute, container.InitialPropertyName);
			if (!string.IsNullOrEmpty(container.PropertyName))
				executeElement.AddAtrribute(PropertyValueAttribute, CreateFormat(_formatIndex++));
			executeElement.AddAtrribute(ElementIdAttribute, string.IsNullOrEmpty(container.InitialElementId) ? container.ElementId : CreateFormat(_formatIndex++));
			executeElement.AddAtrribute(InitialElementIdAttribute, container.InitialElementId);
			if (container.Loop)
			{
				AddAtrribute(executeElement, LoopAttribute, container.Loop);
			}
			executeElement.AddAtrribute(ActionNameAttribute, container.ActionName);
			// A zero or negative duration is left out, matching Load, which reads a missing
			// duration as no value.
			if (container.ActionDuration > 0)
			{
				AddAtrribute(executeElement, DurationAttribute, container.ActionDuration);
			}
			return executeElement;
		}

		/// <summary>
		/// Добавить только не null атрибут.
		/// </summary>
		/// <param name="element">XmlNode element</param>
		/// <param name="name">Имя атрибута</param>
		/// <param name="value">Значение атрибута</param>
		private static void AddAtrribute(this XmlNode element, string name, object value)
		{
			// Null values are skipped; any other value is written through ToString, so ExecuteType
			// gives its member name and Loop gives "True".
			if (value != null)
			{
				element.AddAtrribute(name, value.ToString());
			}
		}

		private static string GetAttributeAsString(this XmlNode element, string name)
		{
			return element.Attribute(name);
		}

		private static string CreateFormat(int formatIndex)
		{
			// Doubled braces escape in string.Format, so 3 gives "{3}".
			return string.Format("{{{0}}}", formatIndex);
		}
	}
}
