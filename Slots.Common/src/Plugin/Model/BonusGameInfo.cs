/*
 * Four integer progress figures of a bonus game, named as the server names them.
 */
namespace Slots.Common.Plugin.Model
{
    public class BonusGameInfo
    {
        public int userProgress { get; set; }
        public int termToOpen { get; set; }
        public int availableFromlevel { get; set; }
        public int userStars { get; set; }
    }
}
