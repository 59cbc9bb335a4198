using System.Collections.Generic;

namespace Evtero.SceneV2.Resource
{
    /// <summary>
    /// A scene object of a scene file: its children (keys of other objects in the same scene
    /// resource), the state machine and the actions it gets.
    /// </summary>
    public class SceneObjectResource : GameComponentResource
    {
        public SceneObjectResource()
        {
            Children = new List<string>();
        }

        public List<string> Children { get; set; }

        public StateMachineResource StateMachine { get; set; }

        public ActionsResource Actions { get; set; }

        /// <summary>
        /// Searches this object's subtree, breadth first, for an object whose key or Id is the
        /// given name; null when there is none.
        /// </summary>
        public SceneObjectResource Find(SceneResource scene, string name)
        {
            var queue = new Queue<SceneObjectResource>();
            queue.Enqueue(this);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                foreach (var childName in current.Children)
                {
                    var child = scene.Get(childName);
                    if (child == null)
                    {
                        continue;
                    }
                    if (child.Name == name || child.Id == name)
                    {
                        return child;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
