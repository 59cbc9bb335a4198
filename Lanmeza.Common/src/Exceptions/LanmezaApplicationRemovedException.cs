/*
 * Subtype of LanmezaApplicationException with message and wrapping constructors, each passing
 * straight to the base.
 */
using System;

namespace Lanmeza.Common.Exceptions
{
	public class LanmezaApplicationRemovedException : LanmezaApplicationException
	{
		public LanmezaApplicationRemovedException(string msg) : base(msg)
		{
		}

		public LanmezaApplicationRemovedException(Exception ex) : base(ex)
		{
		}
	}
}
