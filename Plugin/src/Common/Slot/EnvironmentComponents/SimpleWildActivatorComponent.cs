using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    /// <summary>
    /// Компонент для инициализации WildActivator`а активнувшего вайлда
    /// </summary>
    public class SimpleWildActivatorComponent : EnvironmentComponent
    {
        #region fields
        /// <summary>
        /// Сцена на которой будут проигрываться анимация активации вайлда
        /// </summary>
        protected SceneObject _scene;
        /// <summary>
        /// Менеджер контента
        /// </summary>
        protected IContentManager _contentManager;
        /// <summary>
        /// Построитель объектов сцены
        /// </summary>
        protected SceneBuilder _sceneBuilder;
        /// <summary>
        /// Кол-во собираемых иконок
        /// </summary>
        protected int _slotColumns;
        /// <summary>
        /// Хелпер для получения названий иконок
        /// </summary>
        protected IResourceNameConvention _resourceConvention;
        #endregion
        #region .ctor
        /// <summary>
        /// Создать SimpleWildActivatorComponent
        /// </summary>
        /// <param name="slotColumns">Кол-во собираемых иконок</param>
        /// <param name="resourceConvention">Хелпер для названия иконок</param>
        public SimpleWildActivatorComponent(int slotColumns, IResourceNameConvention resourceConvention)
        {
            _slotColumns = slotColumns;
            _resourceConvention = resourceConvention;
        }
        /// <summary>
        /// Создать SimpleWildActivatorComponent
        /// </summary>
        /// <param name="slotColumns">Кол-во собираемых иконок</param>
        public SimpleWildActivatorComponent(int slotColumns)
        {
            _slotColumns = slotColumns;
            // Without an explicit convention the default resource naming is used.
            _resourceConvention = new DefaultResourceNameConvention();
        }
        #endregion
        #region Implementation of ILoadableComponent<in LoadContext>
        /// <summary>
        /// Процесс загрузки
        /// </summary>
        public override void Load(Slot.LoadContext context)
        {
            _scene = context.Scene;
            _contentManager = context.ContentManager;
            _sceneBuilder = context.SceneBuilder;
        }
        /// <summary>
        /// Процесс выгрузки
        /// </summary>
        public override void Unload(Slot.LoadContext context)
        {
            _scene = null;
            _contentManager = null;
            _sceneBuilder = null;
        }
        #endregion
        #region Overrides of EnvironmentComponent
        /// <summary>
        /// Обработать окружение
        /// </summary>
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // Load must have run first, because the scene, content manager and builder come from
            // the load context and are null after Unload.
            environment.WildActivator = CreateWildActivator(_scene, _contentManager, environment, _sceneBuilder);
            // The activator is given the reel engine only after creation, so CreateWildActivator
            // overrides must not rely on Engine being set.
            environment.WildActivator.Engine = environment.ReelEngine;
        }
        #endregion
        /// <summary>
        /// Создать WildActivator
        /// </summary>
        protected virtual ReelsEngine.IReelAnimationActivator CreateWildActivator(SceneObject scene, IContentManager contentManager, ReelsEngine.BaseGame.GameEnvironment gameEnvironment, SceneBuilder sceneBuilder)
        {
            // Loads the shared wild animation resource once; every column's container is built
            // from this same resource.
            Evtero.SceneV2.Resource.SceneResource res = contentManager.Load<Evtero.SceneV2.Resource.SceneResource>("slot/wild.object");
            // One container per collected column, so the activator receives exactly _slotColumns
            // animation holders.
            SceneObject[] containers = new SceneObject[_slotColumns];

            // All containers hang under the icon animation holder, so they draw in that holder's
            // layer and space.
            SceneObject placeholder = scene.BFSearch<SceneObject>(_resourceConvention.AnimIconHolderName);

            for (int i = 0; i < _slotColumns; i++)
            {
                // Each iteration builds a fresh scene object; containers are never shared between
                // columns.
                containers[i] = sceneBuilder.BuildSceneObject<SceneObject>(_resourceConvention.RootSceneObjectName, res);
                // Column i sits one symbol width to the right of the icon render origin, e.g. with
                // a symbol width of 150 column 3 is offset by 450 on X and 0 on Y.
                containers[i].Model.Position = ((SceneObject)gameEnvironment.IconRenderObject).Model.Position + new Vector2D(gameEnvironment.ReelConfig.SymbolSize.X * i, 0);
                placeholder.AddChild(containers[i]);
            }

            return new ReelsEngine.WildActivator(containers);
        }
    }
}
