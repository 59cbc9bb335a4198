/*
 * Contact entry; Id comes from its address book key, and a set Has flag excludes it from
 * invitations.
 */
namespace Lanmeza.Common.Model
{
	public class LanmezaContact
	{
		public string Name;
		public string Photo;
		public string Language;
		public bool Has;
		public string Id;
	}
}
