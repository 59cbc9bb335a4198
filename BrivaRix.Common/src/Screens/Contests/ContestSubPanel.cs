/*
 * Base for the contest screen's sub panels: each exposes one SceneObject and takes contest data
 * through Init and Update. Dispose disposes that scene object when it is not null, and overriding
 * subclasses call it through base.
 */
using System;
using Slots.Common;
using BrivaRix.Common.Screens.Contests.Data;
using Evtero;
using Evtero.Content;
using Evtero.Scene;

namespace BrivaRix.Common.Screens.Contests
{
    abstract class ContestSubPanel : IDisposable
    {
        protected SoundManager _soundManager = Static.SoundManager;

        public abstract SceneObject SceneObject { get; }

        public virtual void Update(GameTime time) { }

        public virtual void Init(ContestInfo contest) { }

        public virtual void Update(ContestInfo contest) { }

        public virtual void Dispose()
        {
            if (SceneObject != null)
            {
                SceneObject.Dispose();
            }
        }
    }
}
