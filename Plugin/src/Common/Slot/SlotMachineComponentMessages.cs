/*
 * Static registry where extra-win components leave a named marker so later components can see that
 * a popup already fired. ClearMessages empties it and enables CanRunNextComponent, while
 * DisableRunComponents only turns that flag off.
 */
using System.Collections.Generic;

namespace Plugin.Common.Slot
{
	public class BaseSlotComponentMessage 
	{
		public bool IsTriggered { get; private set; }

		public BaseSlotComponentMessage()
		{
			// Every message is marked triggered on creation.
			IsTriggered = true;
		}
	}
	public static class CommunicationComponentsManager
	{
		private static readonly Dictionary<string, BaseSlotComponentMessage> _dictionary = new Dictionary<string, BaseSlotComponentMessage>();
		/// <summary>
		/// False until ClearMessages is first called.
		/// </summary>
		public static bool CanRunNextComponent { get; private set; }

		public static void SendMessage(string messageName, BaseSlotComponentMessage baseSlotComponentMessage)
		{
			// The first message under a name stays; later sends with the same name are ignored.
			if (!_dictionary.ContainsKey(messageName))
			{
				_dictionary.Add(messageName, baseSlotComponentMessage);
			}
		}

		public static BaseSlotComponentMessage GetMessage(string messageName)
		{
			BaseSlotComponentMessage message;
			// Returns null when no component has sent under that name.
			_dictionary.TryGetValue(messageName, out message);
			return message;
		}

		public static void DisableRunComponents()
		{
			CanRunNextComponent = false;
		}

		public static void ClearMessages()
		{
			_dictionary.Clear();
			CanRunNextComponent = true;
		}
	}
}
