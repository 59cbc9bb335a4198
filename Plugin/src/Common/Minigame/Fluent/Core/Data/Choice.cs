namespace Plugin.Common.Minigame.Fluent.Core.Data
{
    /// <summary>
    /// A user's pick among a choice's items: the item picked, its index, and the others.
    /// </summary>
    public class Choice
    {
        public string ChoosenItem { get; set; }

        public int ChoosenItemIndex { get; set; }

        public string[] OtherItems { get; set; }
    }
}
