namespace Evtero.Content
{
	/// <summary>
	/// What is known of the resource being read: the name it was asked for.
	/// </summary>
	public class ResourceInfo
	{
		public string Name { get; private set; }

		public ResourceInfo(string name)
		{
			Name = name;
		}
	}
}
