/*
 * Immutable app credentials passed to authentication. AllPermitionsScope sums the permission
 * flags, e.g. GetFriendsList plus GetProfile gives 5, the same as their bitwise union when no flag
 * repeats.
 */
using System.Collections.Generic;
using System.Linq;
using Lanmeza.Common.Types;

namespace Lanmeza.Common
{
	public class LanmezaClient
	{
		public readonly int AppId;
		public readonly string AccessToken;
		public readonly List<LanmezaPermissions> Permitions;
		public readonly int AllPermitionsScope;

		public LanmezaClient(int appId, List<LanmezaPermissions> permitions, string accessToken)
		{
			AppId = appId;
			Permitions = permitions;
			AccessToken = accessToken;
			AllPermitionsScope = Permitions.Sum(permition => (int) permition);
		}
	}
}
