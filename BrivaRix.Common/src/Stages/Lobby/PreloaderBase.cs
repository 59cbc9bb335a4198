/*
 * Runs a stage's preload in three phases, each reporting into its own child of a composite wrapper
 * around the caller's progress. PreloadAsync first initializes the total reward controller. It
 * then starts the network and CPU phases before awaiting either, so their work can overlap. The
 * late phase starts only after both have finished. Subclasses override the phase methods, and each
 * default reports full progress at once and completes.
 */
using System;
using System.Threading.Tasks;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens;
using Slots.Common.Helpers;
using XLog;

namespace BrivaRix.Common.Stages.Lobby
{
    public abstract class PreloaderBase
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(PreloaderBase).Name);

        private readonly FeaturesChecker.FeaturesChecker _featuresChecker;
        private readonly TrsController _totalRewardController;

        protected PreloaderBase(
            FeaturesChecker.FeaturesChecker featuresChecker,
            TrsController totalRewardController)
        {
            _featuresChecker = featuresChecker;
            _totalRewardController = totalRewardController;
        }

        public virtual async Task PreloadAsync(IViewContext viewContext, IProgress<float> progress)
        {
            var compositeProgress = new CompositeProgress(progress);
            _totalRewardController.Initialize();

            // Both tasks are created before the first await. Because the CPU task is awaited
            // first, the network timing logged below covers only what remains after the CPU phase
            // is done.
            var ioTask = PreloadNetworkStuffAsync(viewContext, compositeProgress.GetChild());
            var cpuTask = PreloadCPUStuffAsync(viewContext, compositeProgress.GetChild());

            using (StopwatchHelper.Profile("Full preloader", m => Log.Info(m)))
            {
                using (StopwatchHelper.Profile("CPU stuff preloading", m => Log.Info(m)))
                    await cpuTask;

                using (StopwatchHelper.Profile("Network stuff preloading", m => Log.Info(m)))
                    await ioTask;

                using (StopwatchHelper.Profile("Late stuff preloading", m => Log.Info(m)))
                    await LatePreloadAsync(viewContext, compositeProgress.GetChild());
            }
        }

        protected virtual Task LatePreloadAsync(IViewContext viewContext, IProgress<float> progress)
        {
            // Reporting 1 marks this child complete, so the overall progress can still reach its
            // end when a subclass leaves a phase unused.
            progress.Report(1);
            return TaskHelpers.CompletedTask;
        }

        protected virtual Task PreloadCPUStuffAsync(IViewContext viewContext, IProgress<float> progress)
        {
            progress.Report(1);
            return TaskHelpers.CompletedTask;
        }

        protected virtual Task PreloadNetworkStuffAsync(IViewContext viewContext, IProgress<float> progress)
        {
            progress.Report(1);
            return TaskHelpers.CompletedTask;
        }
    }
}
