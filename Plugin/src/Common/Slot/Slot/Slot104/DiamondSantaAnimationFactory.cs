using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.Events;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using Slots.Common;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot104
{
    internal class DiamondSantaAnimationFactory
    {
        private readonly BaseActionPlanBuilder _actionPlanBuilder;
        private readonly DiamondSantaRespinsWildActivator _wildActivator;
        private readonly DiamondSantaRespinsAnimationActivator _animationActivator;
        private readonly DiamondSantaSlotParameters _parameters;
        private readonly IEventAggregator _eventAggregator;

        public DiamondSantaAnimationFactory(
                       BaseActionPlanBuilder actionPlanBuilder,
                       DiamondSantaSlotParameters parameters,
                       DiamondSantaRespinsWildActivator wildActivator,
                       DiamondSantaRespinsAnimationActivator animationActivator,
                       IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _actionPlanBuilder = actionPlanBuilder;
            _wildActivator = wildActivator;
            _animationActivator = animationActivator;
            _parameters = parameters;
        }

        public void RespinRecovery(List<int> restoredIndexes)
        {
            // Null or empty input means there is nothing to restore, so no popup message is sent
            // and no wilds are touched.
            if (restoredIndexes == null || restoredIndexes.Count <= 0)
                return;

            _eventAggregator.SendMessageAsync(new SlotEvents.PopupIsOpened());

            List<IconIndex> iconIndexes = restoredIndexes
                .Select(x => x % _parameters.SlotColumns)
                .Distinct()
                .Select(x => new IconIndex(x, 0, _parameters.ExpandengWildIcon, true))
                .ToList();
            
            // One bit per reel: reels 1, 2 and 3 give 0b01110, which is 14.
            int mask = iconIndexes.Aggregate(0, (current, icon) => current | (1 << icon.Reel));

            // Every bit of BigWildMask must be set. Extra reels outside the mask do not prevent
            // the big wild, but one missing reel falls back to the per-reel wilds.
            if( (mask & _parameters.BigWildMask) == _parameters.BigWildMask )
            {
                _wildActivator.StickOnBigWild( new IconIndex( 2, 0, _parameters.ExpandengWildBigIcon, true ) );
            }
            else
            {
                _wildActivator.StickOnWilds( iconIndexes );
            }
        }

        /// <summary>
        /// The recovery runs inside a FuncAction, so nothing is restored until the returned action
        /// is run; viewReels is not used.
        /// </summary>
        public AbstractIntervalAction CreateRespinRecoveryAnimation(List<List<int>> viewReels, List<int> restoredIndexes)
        {
            return new FuncAction(() => { RespinRecovery(restoredIndexes); }, true);
        }

        /// <summary>
        /// The begin step adds no animation of its own, and spinConfig and sounds are not used.
        /// </summary>
        public AbstractIntervalAction CreateBeginRespinAnimation(ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            return new EmptyAction();
        }

        /// <summary>
        /// reelEngine is not used; the other arguments go to the anticipated stop plan.
        /// </summary>
        public AbstractIntervalAction CreateStopRespinPlan(List<List<int>> viewReels, ReelsEngine.ReelEngine reelEngine, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            return _actionPlanBuilder.BuildStopAnticipatedSpinPlan(viewReels, config, spinConfig, sounds);
        }

        public AbstractIntervalAction CreateRespinWinAnimation(List<ReelsEngine.BaseGame.ReelNetAPI.Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            // Each reel is scanned from the top. The first ExpandengWildId cell adds one wild at
            // its row and ends the scan of that reel, while ExpandedWildId cells only mark the
            // reel in the mask.
            List<IconIndex> iconIndexes = new List<IconIndex>();
            int mask = 0;
            for( int i = 0; i < viewReels.Count; i++ )
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    if( viewReels[i][j] == _parameters.ExpandengWildId )
                    {
                        iconIndexes.Add(new IconIndex(i, j, _parameters.ExpandengWildIcon, true));
                        mask |= (1 << i);
                        break;
                    }
                    else if( viewReels[i][j] == _parameters.ExpandedWildId )
                    {
                        mask |= (1 << i);
                    }
                }
            }

            // The line animation is built before the wild check so it can be returned unchanged
            // when no new wild appeared.
            AbstractIntervalAction animation = _actionPlanBuilder.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds);

            // With no ExpandengWildId on screen, the big wild check is skipped as well, even when
            // ExpandedWildId cells have set bits in the mask.
            if( iconIndexes.Count == 0 )
                return animation;

            // The popup message goes first, running wilds are stopped before new ones expand, and
            // the big wild expands after the per-reel wilds.
            var actions = new List <AbstractIntervalAction>();
            actions.Add( new FuncAction( () => _eventAggregator.SendMessageAsync( new SlotEvents.PopupIsOpened() ), true ) );
            actions.Add( _wildActivator.StopWilds() );
            actions.Add( _wildActivator.ExpandWilds( iconIndexes ) );

            if( ( mask & _parameters.BigWildMask ) == _parameters.BigWildMask )
                actions.Add( _wildActivator.ExpandBigWild( new IconIndex( 2, 0, _parameters.ExpandengWildBigIcon, true ) ) );

            // Without win lines, the sequence ends after the wild expansion.
            if( winLines.Count > 0 )
                actions.Add( animation );

            return new SequenceAction( actions );
        }

        public AbstractIntervalAction CreateLastWinAnimation(List<ReelsEngine.BaseGame.ReelNetAPI.Line> winLines, List<List<int>> viewReels, bool nextSpinWillBeFree, ISpinConfig config, IReelSoundModel sounds)
        {
            // Wilds are stopped first and the respin background sound is stopped last. The
            // line-win plan plays only when the next spin will be free; otherwise an empty action
            // takes its place.
            return new SequenceAction(
                _wildActivator.StopWilds(),
                nextSpinWillBeFree
                     ? _actionPlanBuilder.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds)
                     : new EmptyAction(),
                _animationActivator.StopRespinBgSound(nextSpinWillBeFree));
        }

        public AbstractIntervalAction CreateStartRespinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
        {
            // Sound, respin info and wild animations come first, and the start spin plan runs
            // last, after the info's show event has been waited for.
            return new SequenceAction(
                _animationActivator.StartRespinBgSound(),
                _animationActivator.ShowRespinInfo(),
                _wildActivator.PlayWilds(),
                _actionPlanBuilder.BuildStartSpinPlan(config, sounds, anticipatorConfig));
        }

        /// <summary>
        /// viewReels is not used here.
        /// </summary>
        public AbstractIntervalAction CreateEndOfRespinAnimation(List<List<int>> viewReels)
        {
            return _wildActivator.ApplyWilds();
        }
    }
}
