using Evtero;

using BrivaRix.Common.Screens;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace BrivaRix.Common.Stages
{
    /// <summary>
    /// Integral sequence of screens with same logic with which an user can use.
    /// </summary>
    public interface IStage : IDisposable
    {
        /// <summary>
        /// Stage that hierarchically included into oone.
        /// </summary>
        IStage Parent { get; set; }

        /// <summary>
        /// Active screenCamera that exists after closure Start method.
        /// </summary>
        IViewContext Screen { get; }

        /// <summary>
        /// Mark for complete screen by logic.
        /// </summary>
        bool IsCompleted { get; }

        /// <summary>
        /// Released kind of screen context.
        /// </summary>
        void Unload();

        /// <summary>
        /// Token for forcible termination by external.
        /// </summary>
        CancellationToken StageCancellationToken { get; }

        /// <summary>
        /// Busyness state via current activity.
        /// </summary>
        void Update(GameTime time);

        /// <summary>
        /// Внешний ресурс требует затормозить пока он выполняется.
        /// </summary>
        void Pause();

        /// <summary>
        /// Pairs with Pause.
        /// </summary>
        void Resume();

        /// <summary>
        /// Sub screen for pop up modals.
        /// </summary>
        Task<TResult> ShowSubStage<TParams, TResult>(StageBase<TParams, TResult> subStage, TParams parameters) where TParams : StageParamsBase
                                                                                                               where TResult : StageResultBase;

        /// <summary>
        /// Close current state.
        /// </summary>
        void CancelStage();

        /// <summary>
        /// Clear stage state and animation by the next logic.
        /// </summary>
        Task ClearActions();

        /// <summary>
        /// Lets callers check the stage before using it after Dispose.
        /// </summary>
        bool IsDisposed { get; }
    }
}
