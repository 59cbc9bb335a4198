/*
 * Animates a progress panel that counts collected icons toward a target. WithName must be called
 * before Initialize, and Initialize must run first because it looks up the panel's child objects
 * by id. InitProgress sets the bar and the value/size text directly. IncrementProgress builds one
 * action sequence for ActionLauncher: a coin update, then batches of balls flying from stopped
 * reel icons to the indicator, each batch advancing the counter, then the final values. With
 * WithSkipAnimation the sequence also sends skip enable and disable events, and Skip calls
 * ActionLauncher.End.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Plugin.Common.Slot.Events;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Components.ProgressPanel
{
    class ProgressPanelView : IProgressPanelView
    {
        protected ReelsEngine.BaseGame.GameEnvironment GameEnvironment;
        protected ActionLauncher ActionLauncher;
        protected readonly IEventAggregator _eventAggregator;

        protected SceneObject Panel;
        protected SceneObject Prize;
        protected SceneObject Indicator;
        protected SceneObject CoinsIcon;
        protected SceneObject ValueIcon;
        protected TextSceneObject ValueTxt;
        protected TextSceneObject CoinsTxt;
        protected ProgressBar Progress;
        protected SceneObject[] ProgressBalls;

        private List<Entity> _animEntities = new List<Entity>();
        private bool _isSkipEnabled = false;

        protected string PanelName = "progress_bar";

        public ProgressPanelView(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public ProgressPanelView WithName(string name)
        {
            PanelName = name;
            return this;
        }

        public ProgressPanelView WithSkipAnimation()
        {
            _isSkipEnabled = true;
            return this;
        }

        public virtual void Initialize(SceneObject scene, GameEnvironment gameEnvironment)
        {
            Panel = scene.FindById<SceneObject>(PanelName);
            Prize = Panel.FindById<SceneObject>("home");
            Indicator = Panel.FindById<SceneObject>("indicator");
            ValueIcon = Panel.FindById<SceneObject>("value_icon");
            CoinsIcon = Panel.FindById<SceneObject>("coins_icon");
            ValueTxt = Panel.FindById<TextSceneObject>("value_txt");
            CoinsTxt = Panel.FindById<TextSceneObject>("coins_txt");
            Progress = Panel.FindById<ProgressBar>("progress");
            // Collects every scene object matching the progress_ball pattern; their count sets how
            // many balls fly at once.
            ProgressBalls = scene.FindAllByPattern("progress_ball{0}").ToArray();
            GameEnvironment = gameEnvironment;
            ActionLauncher = new ActionLauncher(scene);
        }

        public virtual void InitProgress(int value, int size, double coins)
        {
            Progress.Numeric.SetValues(0, value, size + 1);
            // For value 3 and size 10 the text reads 3/10.
            ValueTxt.Text = String.Format("{0}/{1}", value,size);
            CoinsTxt.Text = coins.ToCommaSeparatedStringWithFractional();
        }

        public virtual Task IncrementProgress(int value, int size, double coins, List<IconIndex> icons)
        {
            // Entities are gathered while the list is being built, so clearing here keeps only
            // this call's icons for the skip cleanup.
            _animEntities.Clear();

            var list = new List<AbstractIntervalAction>
                {
                    new FuncAction(() => CoinsTxt.Text = coins.ToCommaSeparatedStringWithFractional()),
                    new FuncAction(() => CoinsIcon.PostStateMachineEvent("anim"))
                };

            AbstractIntervalAction skipAction = null;

            // i advances only in the inner loop, so each pass takes up to ProgressBalls.Length
            // icons. With 7 icons and 3 balls the batches are 3, 3 and 1, and ProgressBalls must
            // be non-empty whenever icons are given, or i never advances.
            for (var i = 0; icons != null && i < icons.Count; )
            {
                // The popup-opened message and the skip enable are queued once, before the first
                // batch.
                if (i == 0)
                {
                    list.Add(new FuncAction(() => _eventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>(new SlotEvents.PopupIsOpened())));

                    if (_isSkipEnabled)
                    {
                        list.Add(new FuncAction(() => _eventAggregator.SendMessageAsync<SkipEvents.Enabled>()));

                        skipAction = new FuncAction(() => _eventAggregator.SendMessageAsync<SkipEvents.Disabled>());

                    }
                }

                var progressBallAction = new List<AbstractIntervalAction>();

                for (var j = 0; j < ProgressBalls.Length && i < icons.Count; j++, i++)
                {
                    var icon = icons[i];

                    var progressBall = ProgressBalls[j];
                    progressBallAction.Add(GetFlyBallAction(icon, progressBall));
                }
                // step is the count reached after this batch. With value 10 and 7 icons it is 6, 9
                // and 10 after the three batches above, so the counter climbs from the pre-spin
                // total.
                var step = value - icons.Count + i;
                list.Add(new ParallelAction(progressBallAction));
                list.Add(new FuncAction(() => Progress.Numeric.SetValues(0, step, size + 1)));
                list.Add(new FuncAction(() => ValueTxt.Text = String.Format("{0}/{1}", step, size)));
                list.Add(new FuncAction(() => ValueIcon.PostStateMachineEvent("anim")));
                list.Add(new FuncAction(() => { Prize.PostStateMachineEvent("default"); Prize.PostStateMachineEvent("win"); }));
                // Chosen at build time: the batch whose step reaches size gets big_win instead of
                // anim.
                list.Add(step != size ? Indicator.PostStateMachineEventAndWait("anim") : Indicator.PostStateMachineEventAndWait("big_win"));
            }

            // Sets the final values again, so the panel is correct even when icons is null or
            // empty and no batch ran.
            list.Add(new FuncAction(() => Progress.Numeric.SetValues(0, value, size + 1)));
            list.Add(new FuncAction(() => ValueTxt.Text = String.Format("{0}/{1}", value, size)));
            if (value == size)
            {
                list.Add(Prize.PostStateMachineEventAndWait("big_win"));
            }
            else
            {
                list.Add(new FuncAction(() => Indicator.PostStateMachineEvent("default")));
            }
            // skipAction exists only when skip is enabled and at least one icon was given. The
            // cleanup then adds a StopIconAction for every collected entity, resets the prize and
            // sends the disable event.
            if (skipAction != null)
            {
                list.AddRange(_animEntities.Select((entity) => ProgressPanelHelper.StopIconAction(GameEnvironment, entity)));
                list.Add(new FuncAction(() => Prize.PostStateMachineEvent("default")));
                list.Add(skipAction);
            }

            return ActionLauncher.StartActionsAsync(list);
        }

        public virtual void SetActive(bool isEnable)
        {
            Panel.PostStateMachineEvent(isEnable ? "show" : "lock");
        }


        private AbstractIntervalAction GetFlyBallAction(IconIndex icon, SceneObject progressBall)
        {
            // A missing entity yields an EmptyAction, so that ball stays idle while the batch
            // still holds one action per icon.
            var entity = GameEnvironment.ReelEngine.GetStopedEntity(icon.Reel, icon.Line);
            if (entity != null)
            {
                _animEntities.Add(entity);

                // The ball's start position is read from the entity when the action runs, not when
                // the sequence is built.
                return new SequenceAction(
                        GetIconAction(entity),
                        new FuncAction(() => progressBall.Model.Position = GameEnvironment.ReelEngine.GetIconMiddlePosition(entity)), 
                        new FuncAction(() => progressBall.PostStateMachineEvent("show")),
                        new MoveToObject(progressBall, Indicator).WithInterpolateFunction(Vector2D.LinearInterpolation).WithDuration(0.8f * 640), 
                        new FuncAction(() => progressBall.PostStateMachineEvent("default"))
                    );
            }
            return new EmptyAction();
        }

        protected virtual AbstractIntervalAction GetIconAction(Entity entity)
        {
            return ProgressPanelHelper.GetStartIconAction(GameEnvironment, entity);
        }

        public void Skip()
        {
            ActionLauncher.End();
        }
    }
}
