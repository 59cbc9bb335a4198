/*
 * Plain holder for one executor parameter; ExecutorContext fills each property from an attribute
 * of the same role, uses empty strings for missing ones, and formats Win or Lose.
 */
namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public class StateFieldDescription
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public string Win { get; set; }

        public string Lose { get; set; }

        public string Undefined { get; set; }

        public string ExtraWin { get; set; }

        public string ExtraLose { get; set; }

        public string WinDim { get; set; }

        public string LoseDim { get; set; }
        public string Selection { get; set; }
    }
}
