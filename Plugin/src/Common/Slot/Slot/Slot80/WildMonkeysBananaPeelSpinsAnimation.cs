/*
 * Builds the opening animation for banana peel free spins. Each reel whose visible icons include
 * the banana peel wild gets one action that starts the wild activator on that reel. After a fixed
 * delay these actions run in sequence, in parallel with the feature video. If no reel has the
 * wild, nothing plays, not even the video.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysBananaPeelSpinsAnimation : WildMonkeysAnimationBase
    {
        private const int SHOW_BANANA_PEEL_WILDS_DELAY = 3750;
        private const string FEATURE_SCENE_PATH = "slot/features/special.object";
        private const string FEATURE_VIDEO_ID = "gorila_special_video";

        public WildMonkeysBananaPeelSpinsAnimation(LoadContext context)
            : base(context)
        {
        }

        public AbstractIntervalAction GetStartAnimationActions(SpinResponse response, IReelAnimationActivator wildActivator)
        {
            var wildActions = new List<AbstractIntervalAction>();
            for (var reelIdx = 0; reelIdx < response.ViewReels.Count; reelIdx++)
            {
                for (var iconIdx = 0; iconIdx < response.ViewReels[reelIdx].Count; iconIdx++)
                {
                    var icon = response.ViewReels[reelIdx][iconIdx];
                    if (WildMonkeysConstants.BANANA_PEEL_WILD_INDEX == icon)
                    {
                        // The loop variable is copied because a C# for-loop variable is shared
                        // across iterations. Without the copy, every closure would see the final
                        // reelIdx.
                        var reelIndex = reelIdx;
                        wildActions.Add(new FuncAction(() => wildActivator.Start(reelIndex, 0, WildMonkeysConstants.BANANA_PEEL_WILD_INDEX, 0)));
                        // Only one action is added per reel, however many banana peel wilds it
                        // shows. For example, wilds on reels 1 and 3 give: delay, start reel 1,
                        // start reel 3.
                        break;
                    }
                }
            }
            if (wildActions.Count == 0)
            {
                return new EmptyAction();
            }
            // The delay goes first, so the wilds appear only after the video has been running for
            // SHOW_BANANA_PEEL_WILDS_DELAY.
            wildActions.Insert(0, new EmptyAction().WithDuration(SHOW_BANANA_PEEL_WILDS_DELAY));
            return new ParallelAction(
                base.ShowVideoActions(FEATURE_SCENE_PATH, FEATURE_VIDEO_ID),
                new SequenceAction(wildActions));
        }
    }
}
