/*
 * Gathers named animations for one scene item. It finds the item object by formatting a pattern
 * with an id, then collects every action with a given state name from the objects under it. The
 * collected actions run together as one ParallelAction per state. GetAnimation hands back the
 * stored action, or an empty action for an unknown state.
 */
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Scene;
using Evtero;
using Plugin.Common;

namespace Plugin.MiniGame
{
    class SelectedItem
    {
		private Dictionary<string, AbstractIntervalAction> m_itemActions = new Dictionary<string, AbstractIntervalAction>();
		public string SELECTION_PATTERN;

		/// <summary>
		/// This constructor leaves SELECTION_PATTERN unset and relies on GetItem. Fly, which uses
		/// it, overrides GetItem with its own pattern.
		/// </summary>
		public SelectedItem(ref SceneObject scene, string[] states, int id)
		{			
			for (int i = 0; i < states.Length; i++)
			{
                var itemActions = BuildItemActions(ref scene, GetItem(id), states[i]);
                // Dictionary.Add throws on a state name that appears twice in states.
                m_itemActions.Add(states[i], new ParallelAction(itemActions));				
			}
		}
		
		public SelectedItem(ref SceneObject scene, string[] states, string selectionPattern, int id = 0)
		{
			SELECTION_PATTERN = selectionPattern;
			
			for (int i = 0; i < states.Length; i++)
			{
                var itemActions = BuildItemActions(ref scene, GetItem(id), states[i]);               
                m_itemActions.Add(states[i], new ParallelAction(itemActions));				
			}
		}
		
		public SelectedItem(ref SceneObject scene, string state, string selectionPattern, int id = 0)
		{
			SELECTION_PATTERN = selectionPattern;			
            var itemActions = BuildItemActions(ref scene, GetItem(id), state);
            m_itemActions.Add(state, new ParallelAction(itemActions));
		}				
		
		public AbstractIntervalAction GetAnimation(string animation)
		{
			AbstractIntervalAction action;
			// Returns the same stored instance on each call for a known state.
			if (m_itemActions.TryGetValue(animation, out action))
				return action;
			
			return new EmptyAction();
		}
		
		public void SetItemText(ref SceneObject scene, int selection, int text)
		{
			// The object is found by formatting the pattern with selection; a pattern with no
			// placeholder ignores selection. A missing object leaves the text unchanged.
			SceneObject obj = scene.FindById<SceneObject>(GetItem(selection));
			if (obj != null)
			{
				foreach (var t in obj.FindByType<TextSceneObject>())
					t.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(text);
			}
		}
		    
        /// <summary>
        /// Returns an empty list when the object is missing, and this becomes an empty
        /// ParallelAction.
        /// </summary>
        private List<AbstractIntervalAction> BuildItemActions(ref SceneObject scene, string obj, string animation)
        {
            var resultedObj = scene.FindById<SceneObject>(obj);
            var actions = new List<AbstractIntervalAction>();
            if(resultedObj != null)
            {
                foreach(var s in resultedObj.FindByType<SceneObject>())
                {
                    foreach(var a in s.Actions)
                    {
                        // Only actions whose key equals the state name are taken; other actions on
                        // the same objects are ignored.
                        if(a.Key.Equals(animation))
                        {
                            actions.Add(a.Value);                            
                        }
                    }
                }
            }
            return actions;
        }


        protected virtual string GetItem(int index)
        {
			// Example: the pattern "fly_{0:d2}" with index 5 gives "fly_05".
			return string.Format(SELECTION_PATTERN, index);
        }
    }
}
