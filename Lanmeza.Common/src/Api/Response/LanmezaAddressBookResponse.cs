using System.Collections.Generic;
using Lanmeza.Common.Model;

namespace Lanmeza.Common.Api.Response
{
	/// <summary>
	/// Keys are user ids, and they are copied into LanmezaContact.Id.
	/// </summary>
	public class LanmezaAddressBookResponse : BaseLanmezaResponse
	{
		public Dictionary<string, LanmezaContact> AppAddressBook;
	}
}
