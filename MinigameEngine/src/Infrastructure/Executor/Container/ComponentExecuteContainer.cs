/*
 * Drives scene elements through state transitions and property assignments described in markup.
 * Load reads the event id, source state, iteration count and named properties. GetExecutorCore
 * evaluates these against the message for each target element and builds state executors and
 * property-change executors. When there is more than one executor, they are bundled into one
 * group. States are resolved through each element's state machine, and property values are
 * converted to the type of the matching component property.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evtero;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using Evtero.Scene;
using System;
using Evtero.States;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	public class ComponentExecuteContainer : ElementExecuteContainer
	{
		private const string RootSceneId = "root";
		private const string EventIdAttribute = "eventId";
		private const string LoopAttribute = "loop";
		private const string IterationsAttribute = "iterations";

		private const string PropertyCollectionElement = "properties";
		private const string PropertyElement = "property";
		private const string ValueAttribute = "value";
		private const string NameAttribute = "name";
		private const string DataFormatAttribute = "dataFormat";
		private const string FromStateAttribute = "fromState";

		public string EventId;
		public string FromState;
		public Dictionary<string, ComponentProperty> Properties { get; private set; }
		/// <summary>
		/// Passed to every state executor; it stays 1 unless the iterations attribute is present.
		/// </summary>
		protected int IterationCount;


		public ComponentExecuteContainer()
			: base(ExecuteType.ComponentAction)
		{
			Properties = new Dictionary<string, ComponentProperty>();
			IterationCount = 1;
		}

		public override void Load(XmlNode el)
		{
			base.Load(el);
			EventId = el.GetAttributeAsString(EventIdAttribute);
			Loop = el.Attribute(LoopAttribute) != null;
			FromState = el.GetAttributeAsString(FromStateAttribute);
			string strIterations = el.GetAttributeAsString(IterationsAttribute);

			if (!string.IsNullOrEmpty(strIterations))
			{
				// Convert.ToInt32 throws on non-numeric text, so a malformed iterations value
				// makes loading fail.
				IterationCount = Convert.ToInt32(strIterations);
			}

			foreach (XmlNode property in el.Descendants(PropertyElement))
			{
				string propertyName = property.Attribute(NameAttribute);
				string propertyValue = property.Attribute(ValueAttribute);

				// Property nodes without a name or value are skipped; a repeated name makes
				// Dictionary.Add throw.
				if (propertyName != null && propertyValue != null)
				{
					var componentProperty = new ComponentProperty { Value = propertyValue };
					string formatString = property.Attribute(DataFormatAttribute);
					if (formatString != null)
					{
						componentProperty.DataFormat = formatString;
					}

					Properties.Add(propertyName, componentProperty);
				}
			}
		}

		protected override IEnumerable<IOnceExecute> GetExecutorCore(SceneObject scene, List<string> elements, MessageContext context)
		{
			// With no target elements nothing runs, even when properties are configured.
			if (!elements.Any())
			{
				return Enumerable.Empty<IOnceExecute>();
			}

			var executors = new List<IOnceExecute>();
			var eventIds = context.EvalAsEnumerable<string>(EventId).ToList();
			var fromStates = context.EvalAsEnumerable<string>(FromState).ToList();
			if (eventIds.Any())
			{
				for (int i = 0; i < elements.Count; i++)
				{
					var eventId = eventIds.GetValueByIndex(i);
					var fromState = fromStates.GetValueByIndex(i);
					string id = elements[i];
					// An element whose paired event id is null gets no state executor, but it can
					// still get property changes below.
					if (eventId != null)
					{
						executors.Add(CreateStateExecuter(scene, id, eventId, fromState, Loop, IterationCount));
					}
				}
			}

			foreach (var property in Properties)
			{
				// A formatter from FormatHelper is passed to the evaluation only when dataFormat
				// is set.
				Func<object, string> propertyEvaluator = !string.IsNullOrEmpty(property.Value.DataFormat) ? FormatHelper.GetFormatter(property.Value.DataFormat) : null;
				var values = context.EvalAsEnumerable<object>(property.Value.Value, propertyEvaluator).ToList();
				if (values.Any())
				{
					for (int i = 0; i < elements.Count; i++)
					{
						object value = values.GetValueByIndex(i);
						string id = elements[i];
						// The property key is evaluated too, so the property name looked up on
						// components can come from the message.
						Tuple<List<ReflectComponent>, object> pair = GetPropertySet(scene, id, context.EvalAsString(property.Key), value);
						executors.Add(new PropertyChangeOnceExecute(pair.Item1, pair.Item2, property.Key));
					}
				}
			}

			// Example: two elements with an event id and one property give four executors,
			// returned as one group that waits for all; a single executor is returned unwrapped.
			if (executors.Count > 1)
			{
				return new[] { new GroupOnceExecute(executors, IsInitial, GroupWaitType.All) };
			}

			return executors;
		}

		private StateOnceExecute CreateStateExecuter(SceneObject scene, string elementId, string eventId, string fromState, bool loop, int iteration = 1)
		{
			// Falls back to the first element owning a state with this event id when no element
			// has the unique id.
			SceneObject el = scene.FindByUniqueId(elementId) ?? scene.FindElementsByStateId(eventId).FirstOrDefault();
			if (el == null)
			{
				throw new ArgumentException(string.Format("Can't to find element: {0} with state: {1}", elementId, eventId));
			}

			State newState = el.StateMachine.FindStateById<State>(eventId);
			if (newState == null)
			{
				throw new ArgumentException(string.Format("The element's {0} state machine does not contains state with id: {1}.", elementId, eventId));
			}

			// With a source state StateFromOnceExecute is used; both ids must exist in the
			// element's state machine or an ArgumentException is thrown.
			if (!string.IsNullOrEmpty(fromState))
			{
				State currentState = el.StateMachine.FindStateById<State>(fromState);
				if (currentState == null)
				{
					throw new ArgumentException(string.Format("The element's {0} state machine does not contains state with id: {1}.", elementId, fromState));
				}
				return new StateFromOnceExecute(el.StateMachine, newState, currentState, loop, IsInitial, iteration);
			}

			return new StateOnceExecute(el.StateMachine, newState, loop, IsInitial, iteration);
		}

		private static Tuple<List<ReflectComponent>, object> GetPropertySet(SceneObject scene, string elementId, string propertyName, object value)
		{
			var elements = scene.FindAllByUniqueId(elementId).ToList();
			// The id root, in any letter case, targets the scene itself, but only when no element
			// carries that id.
			if (!elements.Any() && string.Compare(elementId, RootSceneId, StringComparison.OrdinalIgnoreCase) == 0)
			{
				elements.Add(scene);
			}

			var setElements = elements.OfType<ReflectComponent>().Where(x => x.PropertyMap.ContainsProperty(propertyName)).ToList();
			if (!setElements.Any())
			{
				throw new ArgumentException(string.Format("There are no elements with id: {0} and property {1}", elementId, propertyName));
			}

			// The target type comes from the first match, and the one converted value goes to
			// every match. Enums are parsed ignoring case; other types go through
			// Convert.ChangeType, so text 3 becomes the int 3 for an int property.
			Type propertyType = setElements.First().PropertyMap.GetPropertyHolder(propertyName).PropertyType.Type;
			object resultValue = propertyType.GetTypeInfo().IsEnum ? Enum.Parse(propertyType, value.ToString(), true) : Convert.ChangeType(value, propertyType);
			return new Tuple<List<ReflectComponent>, object>(setElements, resultValue);
		}
	}
}
