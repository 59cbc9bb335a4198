using System.Collections.Generic;
using Evtero.Actions;

namespace MinigameEngine.Infrastructure.Messaging
{
	/// <summary>
	/// What a round is told to do: a result (the name of the script step to run) and named values
	/// the step's expressions read.
	/// </summary>
	public interface IRoundMessage : IMessageCore
	{
		long TotalWin { get; set; }
		long SelectedValue { get; set; }
		IEnumerable<object> OtherValues { get; set; }
		IEnumerable<object> AllValues { get; set; }
		int Picks { get; set; }
		bool SetPicksManually { get; set; }
		bool IsShare { get; set; }
		bool IsRestore { get; set; }
		MessageResult Result { get; set; }
		string Name { get; set; }
		SelectionEventArgs SelectionArgs { get; set; }
		Dictionary<string, AbstractAction> DynamicActions { get; }
		IEnumerable<string> States { get; set; }

		object GetPropertyValue(string key);
		void SetValue(string key, object value);
		object GetSelection();
	}
}
