namespace Slots.Common.API.Model.Jackpot
{
    public class JackpotStaticDataDto
    {
        /// <summary>
        /// Empty, not null, when no jackpot data came.
        /// </summary>
        public JackpotInfoDto[] JackpotsInfo { get; set; } = new JackpotInfoDto[0];
    }
}
