namespace Slots.Common.Authentication.SocialNetwork
{
    /// <summary>
    /// One post on the player's wall: the picture, the link a click opens, its texts and the
    /// action (a JSON link object).
    /// </summary>
    public class PostToWallParams
    {
        public string Title { get; set; }

        public string PictureUrl { get; set; }

        public string LinkUrl { get; set; }

        public string Description { get; set; }

        public string Action { get; set; }
    }
}
