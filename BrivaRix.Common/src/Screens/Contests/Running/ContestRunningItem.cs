/*
 * One row of the running contests list: machine icon, place, prize, time left and a progress bar.
 * SetData fills the row. A handler on the time text's frame pulse redraws the time and progress
 * only when the truncated time value changes, not on every frame.
 */
using System;
using BrivaRix.Common.Screens.Contests.Rank;
using BrivaRix.Common.Screens.Contests.Data;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common.Utils;

namespace BrivaRix.Common.Screens.Contests.Running
{
    class ContestRunningItem : ScrollSceneItem
    {
        private SceneObject _sprite;
        private TextSceneObject _coins;
        private TextSceneObject _place;
        private TextSceneObject _time;
        private ContestRunningItemData _data;
        private long _lastTime;
        private ContestProgress _progress;

        public ContestRunningItem(IContentManager contentManager) : base(contentManager, "sceneRunning.object")
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();

            var progressObject = _sceneObject.FindById<SceneObject>((FastString)"Progress");
            _progress = new ContestProgress(progressObject.Model);
            _sprite = _sceneObject.FindById<SceneObject>((FastString)"ForIcon");
            _coins = _sceneObject.FindById<TextSceneObject>((FastString) "CoinsText");
            _place = _sceneObject.FindById<TextSceneObject>((FastString) "PlaceText");
            _time = _sceneObject.FindById<TextSceneObject>((FastString)"TimeText");

            _time.FramePulse.FramePulsate += OnUpdate;
        }

        public void SetData(ContestRunningItemData data)
        {
            _data = data;
            _sprite.SetSingleChild(data.MachineButton);
            _place.Text = data.Info.Rank.ToCommaSeparatedString();
            _coins.Text = data.Info.Prize.ToShortenedString(4, 1);

            _time.Text = data.Info.TimeToFinish.ToTimeString();
            // Time left is scaled by 0.001 and truncated, so 65400 becomes 65. OnUpdate compares
            // against this to know when the shown time needs redrawing.
            _lastTime = (long)(data.Info.TimeToFinish * 0.001f);

            UpdateProgress();
        }

        private void UpdateProgress()
        {
            // Progress is the part of the contest already passed: one minus the share of Duration
            // still left.
            double progress = 1 - _data.Info.TimeToFinish/_data.Info.Duration;
            _progress.Update(progress);
        }

        private void OnUpdate(float dt)
        {
            // The handler is attached in InitializeComponents, before any data is set, so it does
            // nothing until SetData has run.
            if (_data != null)
            {
                var time = (long)(_data.Info.TimeToFinish * 0.001f);
                if (_lastTime != time)
                {
                    _time.Text = _data.Info.TimeToFinish.ToTimeString();
                    _lastTime = time;
                    UpdateProgress();
                }
            }
        }
    }
}
