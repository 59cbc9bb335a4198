/*
 * Base type for the parameters StageManager passes to each stage's PreLoad and Load.
 */
namespace BrivaRix.Common.Stages
{
	public class StageParamsBase
	{
		public static readonly StageParamsBase Empty = new StageParamsBase();
	}
}
