namespace Evtero.Content
{
	/// <summary>
	/// Turns the stream of a ContentReader into a resource of type T. Each reader in the engine
	/// with a parameterless constructor is found by ContentManager for its T.
	/// </summary>
	public interface IContentTypeReader<T>
	{
		object ReadObject(ContentReader reader, object instance);

		T ReadType(ContentReader reader, object instance);
	}
}
