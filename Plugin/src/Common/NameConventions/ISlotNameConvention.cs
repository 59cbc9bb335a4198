/*
 * Scene names a slot uses for its background object, that object's free spins, gift and default
 * states, the anticipation containers and the lines label.
 */
namespace Plugin.Common.NameConventions
{
    public interface ISlotNameConvention
    {
        string BgObject { get; }
        string BgFsShowState { get; }
        string BgFsHideState { get; }
        string BgGiftEnabled { get; }
        string BgGiftDisabled { get; }
        string BgDefaultState { get; }
        string BgAnticipationContainer { get; }
        string VideoAnticipationContainer { get; }
        string LinesLabel { get; }
    }
}
