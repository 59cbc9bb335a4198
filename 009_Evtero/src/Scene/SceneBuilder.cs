using Evtero.Content;
using Evtero.Scene.Resource;

namespace Evtero.Scene
{
    /// <summary>
    /// Builds a scene of the first scene format: a root object (with the asset name as its id and
    /// the size that holds its children) over the objects of the resource.
    /// </summary>
    public class SceneBuilder
    {
        public SceneObject BuildScene(Game game, IContentManager contentManager, SceneResource resource)
        {
            var root = new SceneObject(game, contentManager);
            if (resource.AssetName != null)
            {
                root.Id = new FastString(resource.AssetName);
            }
            int width = 0, height = 0;
            foreach (var objectResource in resource.Objects)
            {
                var child = Build(game, contentManager, objectResource);
                root.AddChild(child);
                width = System.Math.Max(width, (int)(child.Model.Position.X + child.Model.Size.Width));
                height = System.Math.Max(height, (int)(child.Model.Position.Y + child.Model.Size.Height));
            }
            root.Model.Size = new Size(width, height);
            return root;
        }

        private SceneObject Build(Game game, IContentManager contentManager, ObjectResource resource)
        {
            var type = string.IsNullOrEmpty(resource.Type) ? typeof(ComplexSceneObject) : SceneObjectFactory.ResolveType(resource.Type) ?? typeof(SceneObject);
            var sceneObject = SceneObjectFactory.Create(type, game, contentManager);
            if (resource.Id != null)
            {
                sceneObject.Id = new FastString(resource.Id);
            }
            SceneObjectFactory.ApplyProperties(sceneObject, resource.Properties);
            foreach (var childResource in resource.Children)
            {
                sceneObject.AddChild(Build(game, contentManager, childResource));
            }
            return sceneObject;
        }
    }
}
