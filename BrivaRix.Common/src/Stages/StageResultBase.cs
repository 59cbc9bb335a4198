/*
 * Base type for values a stage's Run returns, which StageManager dispatches on by runtime type,
 * plus a variant that carries an exception.
 */
using System;

namespace BrivaRix.Common.Stages
{
	public class StageResultBase
	{
		public static readonly StageResultBase Empty = new StageResultBase();
	}

	public class StageResultWithException : StageResultBase
	{
		public Exception Exception { get; set; }

		public StageResultWithException()
		{
		}

		public StageResultWithException(Exception ex)
		{
			Exception = ex;
		}

	}
}
