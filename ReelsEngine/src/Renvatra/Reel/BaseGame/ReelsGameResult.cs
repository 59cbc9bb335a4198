/*
 * A plain data holder of public fields, with no logic or checks.
 */
namespace Renvatra.Reel.BaseGame {
	public class ReelsGameResult {
		public int GameId;
		public bool HasBonus;
		public bool RestoreBonus;
		public int BonusNumber;
	}
}
