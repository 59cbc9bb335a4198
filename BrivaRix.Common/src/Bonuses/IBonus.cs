/*
 * Declares a collectable bonus whose availability and recovery checks are awaited, and whose
 * TryCollect builds a result type that must have a parameterless constructor.
 */
namespace BrivaRix.Common.Bonuses
{
    using System.Threading;
    using System.Threading.Tasks;
    using Stages;

    /// <summary>
    /// The Bonus interface.
    /// </summary>
    public interface IBonus
    {
        Task<bool> IsNeedRecovery { get; }

        Task<bool> IsBonusAvailable { get; }

        Task<T> TryCollect<T>(StageBase requestedStage, CancellationToken cancellationToken = default(CancellationToken)) where T : StageResultWithException, new();
    }
}
