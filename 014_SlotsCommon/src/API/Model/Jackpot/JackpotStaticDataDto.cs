namespace Slots.Common.API.Model.Jackpot
{
    public class JackpotStaticDataDto
    {
        public JackpotInfoDto[] JackpotsInfo { get; set; }
    }
}
