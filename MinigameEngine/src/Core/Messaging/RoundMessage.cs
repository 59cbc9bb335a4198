/*
 * Round message whose typed properties all live in one string-keyed dictionary, so a value a
 * script sets with SetValue("TotalWin", ...) is the one TotalWin returns. The constructors give
 * every value-typed property a stored value, so their getters find a key to cast. Copying from
 * another RoundMessage takes the whole dictionary; copying from any other IRoundMessage takes only
 * the interface's typed properties.
 */
using System.Collections.Generic;
using Evtero.Actions;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Core.Messaging
{
	/// <summary>
	/// A round message keeping its values in a string-keyed bag, so the script expressions of a step
	/// read any of them by name ("{TotalWin}", "{currentSelectedId}").
	/// </summary>
	public class RoundMessage : IRoundMessage
	{
		/// <summary>
		/// The buttons component writes this key while it handles the message; until then
		/// GetSelection returns null.
		/// </summary>
		private const string CurrentSelectedIndexKey = "currentSelectedIndex";

		/// <summary>
		/// Holds both the typed properties and any keys written by components or scripts.
		/// </summary>
		private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

		public RoundMessage()
			: this(MessageResult.Win)
		{
		}

		public RoundMessage(MessageResult result)
		{
			Result = result;
			DynamicActions = new Dictionary<string, AbstractAction>();
			TotalWin = 0;
			SelectedValue = 0;
			OtherValues = new List<object>();
			// A fresh message allows one pick and is shared by default.
			Picks = 1;
			IsShare = true;
			IsRestore = false;
		}

		/// <summary>
		/// A copy of another message: its result, values and dynamic actions.
		/// </summary>
		public RoundMessage(IRoundMessage source)
			: this(source.Result)
		{
			Name = source.Name;
			SetPicksManually = source.SetPicksManually;
			foreach (var action in source.DynamicActions)
			{
				// Entries go into this message's own dictionary, so adding an action to the copy
				// leaves the source's map unchanged; the action objects themselves are shared.
				DynamicActions[action.Key] = action.Value;
			}

			var message = source as RoundMessage;
			if (message != null)
			{
				// Overwrites the defaults set by this(source.Result) and also carries
				// script-written keys. Values are not cloned, so an OtherValues list is the same
				// object in both messages.
				foreach (var value in message._properties)
				{
					_properties[value.Key] = value.Value;
				}
				return;
			}

			// Other implementations have no bag to copy, so only these typed values carry over.
			TotalWin = source.TotalWin;
			SelectedValue = source.SelectedValue;
			OtherValues = source.OtherValues;
			AllValues = source.AllValues;
			Picks = source.Picks;
			IsShare = source.IsShare;
			IsRestore = source.IsRestore;
			SelectionArgs = source.SelectionArgs;
			States = source.States;
		}

		public MessageResult Result { get; set; }

		public string Name { get; set; }

		public bool SetPicksManually { get; set; }

		public Dictionary<string, AbstractAction> DynamicActions { get; set; }

		public long TotalWin
		{
			// The cast unboxes the stored object, so a value written with SetValue must be a boxed
			// long; a boxed int such as 5 throws InvalidCastException here.
			get { return (long)GetPropertyValue("TotalWin"); }
			set { SetValue("TotalWin", value); }
		}

		public long SelectedValue
		{
			get { return (long)GetPropertyValue("SelectedValue"); }
			set { SetValue("SelectedValue", value); }
		}

		public IEnumerable<object> OtherValues
		{
			get { return (IEnumerable<object>)GetPropertyValue("OtherValues"); }
			set { SetValue("OtherValues", value); }
		}

		public IEnumerable<object> AllValues
		{
			get { return (IEnumerable<object>)GetPropertyValue("AllValues"); }
			set { SetValue("AllValues", value); }
		}

		public int Picks
		{
			get { return (int)GetPropertyValue("Picks"); }
			set { SetValue("Picks", value); }
		}

		public bool IsShare
		{
			get { return (bool)GetPropertyValue("IsShare"); }
			set { SetValue("IsShare", value); }
		}

		public bool IsRestore
		{
			get { return (bool)GetPropertyValue("IsRestore"); }
			set { SetValue("IsRestore", value); }
		}

		public SelectionEventArgs SelectionArgs
		{
			get { return (SelectionEventArgs)GetPropertyValue("SelectionArgs"); }
			set { SetValue("SelectionArgs", value); }
		}

		public IEnumerable<string> States
		{
			get { return (IEnumerable<string>)GetPropertyValue("States"); }
			set { SetValue("States", value); }
		}

		public object GetPropertyValue(string key)
		{
			object value;
			// An unknown key reads as null instead of throwing.
			return _properties.TryGetValue(key, out value) ? value : null;
		}

		public void SetValue(string key, object value)
		{
			_properties[key] = value;
		}

		public object GetSelection()
		{
			return GetPropertyValue(CurrentSelectedIndexKey);
		}
	}
}
