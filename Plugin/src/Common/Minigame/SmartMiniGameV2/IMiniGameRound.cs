/*
 * Contract for one disposable minigame round: Create builds it from content, a response, sounds
 * and start parameters, Restore rebuilds it from a saved response, and StartSelectedAnimation
 * animates a chosen index.
 */
using System;
using Evtero.Content;
using Evtero.Scene;
using Plugin.MiniGame;
using Slots.Common.Plugin.Model;
using ValvoRix.Infrastructure.Sound;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public interface IMiniGameRound : IDisposable
    {
        event EventHandler FinishAnimationCompleted;
        void StartSelectedAnimation(int selection, BonusLevelResponse response,bool isMinigameFinished = false);
        void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams);

        SceneObject Scene { get; }

        RoundItem GetItemByIndex(int index);
        ISoundManager SoundManager { get; }

        void Restore(BonusLevelResponse mBonusStartGameMessage);
    }
}
