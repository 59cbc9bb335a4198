/*
 * Mutable data class with snake-case properties; prize is nullable, so an option may have none.
 */
namespace Slots.Common.Events.Jackpot
{
    public class JackpotMinigameOption
    {
        public long option_id { get; set; }
        public string type { get; set; }
        public string label { get; set; }
        public double value { get; set; }
        public double? prize { get; set; }
    }
}
