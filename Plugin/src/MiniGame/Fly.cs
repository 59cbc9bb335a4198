/*
 * Holds the animations of one fly item and plays one of them through a single action activator.
 * The activator is replaced on each play. The base constructor looks the item up through the
 * GetItem override, so the object id is "fly_" plus the two-digit id. Starting a new animation
 * stops the previous one first.
 */
using Evtero.Scene;
using System;
using Evtero.Actions;

namespace Plugin.MiniGame
{
	sealed class Fly : SelectedItem, IDisposable
	{		
		private const string SELECTION_PATTERN = "fly_{0:d2}";
		/// <summary>
		/// Runs the current animation; null until PlayAnimation is first called and again after
		/// Dispose.
		/// </summary>
		private ActionActivator m_animationActivator;
		
        public Fly(ref SceneObject scene, string[] states, int id) : base(ref scene, states, id)
		{
		}
		
		public void PlayAnimation(ref SceneObject scene, string animation, bool looped = false, bool random = false)
		{
			// Only one animation runs per fly, so the previous activator is stopped before it is
			// replaced.
			if(m_animationActivator != null)
				m_animationActivator.Stop();
			
			var pause = new EmptyAction();
			
			// A random lead-in pause between 100 and 1000 from StaticRandom keeps flies started
			// together out of step.
			if (random)
				pause.Duration = StaticRandom.Instance.Next(100, 1000);
			
			// GetAnimation returns the stored action for that state, so the same action instance
			// is reused on every call.
			var mainAction = (looped) ?
				new SequenceAction(pause, new RepeatAction(GetAnimation(animation))) :
				new SequenceAction(pause, GetAnimation(animation));
			
			m_animationActivator = new ActionActivator(scene.Game, mainAction);
			m_animationActivator.Start();			
		}
		
		public void StopAnimation()
		{
			m_animationActivator.Stop();
		}

        protected override string GetItem(int index)
        {
			return string.Format(SELECTION_PATTERN, index);
        }

        public void Dispose()
        {
	        if(m_animationActivator != null)
	        {		        
		        m_animationActivator.Stop();
		        m_animationActivator = null;
	        }        	          
        }
	}
}
