namespace Evtero.Content
{
	/// <summary>
	/// A content manager that can stand as the parent of others: names a child lacks are asked of
	/// it.
	/// </summary>
	public interface IHierarchicContentManager : IContentManager
	{
	}
}
