namespace Slots.Common.Lobby.Model.Admin
{
    public class UserHighscoreItem
    {
        public string userSnId { get; set; }
        public int level { get; set; }
    }
}
