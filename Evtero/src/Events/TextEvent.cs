/*
 * An event that carries one string, set once through the constructor into a readonly field.
 */
namespace Evtero.Events
{
	public class TextEvent : Event
	{
		public readonly string Text;

		public TextEvent (string newText)
		{
			this.Text = newText;
		}
	}
}
