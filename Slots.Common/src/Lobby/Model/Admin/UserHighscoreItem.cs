/*
 * One user's leaderboard row: their id, level and name.
 */
namespace Slots.Common.Lobby.Model.Admin
{
    public class UserHighscoreItem
    {
        public string userSnId { get; set; }
        public int level { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }

        public string GetFullName()
        {
            // A null or empty last name yields the first name alone, with no trailing space.
            return string.IsNullOrEmpty(lastName) ? firstName : firstName + " " + lastName;
        }
    }
}
