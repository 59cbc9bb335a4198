/*
 * Scene names for a progressive feature: holder, bar, size and progress labels, coin and key
 * prizes, spin feedback, promotion object with its states, flying object state and win state.
 */
namespace Plugin.Common.Slot
{
    public interface IProgressiveNameConvention
    {
        string ProgressHolder { get; }
        string ProgressBar { get; }
        string ProgressSize { get; }
        string EndProgress { get; }
        string CurrentProgress { get; }
        string PrizeCoins { get; }
        string PrizeKeys { get; }
        string SpinFeedBack { get; }
        string SpinFeedBackState { get; }
        string PromotionObject { get; }
        string PromotionState { get; }
        string PromotionStateReset { get; }
        string FlyingObjState { get; }
        string WinState { get; }
    }
}
