/*
 * Reply with one flag saying whether DOS recovery applies.
 */
namespace Slots.Common.Lobby.Model.DOS
{
    public class DOSRecoveryResponse
    {
        public bool recovery { get; set; }
    }
}
