using Slots.Common.Plugin.Model;

namespace Plugin.Common.Minigame.Fluent.Core.Data
{
    /// <summary>
    /// The server's answer to a choice, with the index the user chose.
    /// </summary>
    public class ServerResponse
    {
        public int LocalSelection { get; set; }

        public BonusLevelResponse ServerMessage { get; set; }
    }
}
