/*
 * One player's row in contest standings: id, rank, first name, score value, a normalized value and
 * an image index.
 */
namespace Slots.Common.Lobby.Model.Contests.Response
{
    public class UserInfoDto
    {
        public string userSnId { get; set; }
        public int rank { get; set; }
        public string firstName { get; set; }
        public double value { get; set; }
        public double NormalizedValue { get; set; }
        public int saImageIndex { get; set; }
    }
}
