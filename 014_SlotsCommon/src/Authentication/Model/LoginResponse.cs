namespace Slots.Common.Authentication.Model
{
    public class LoginResponse
    {
        public int errorCode { get; set; }
    }
}
