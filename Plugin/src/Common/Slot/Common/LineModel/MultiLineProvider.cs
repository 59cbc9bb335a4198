/*
 * Builds one line model per engine, loading each engine's sheets from file names suffixed with its
 * index. Create returns null; callers read the models from LineModels, which holds them in index
 * order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using ReelsEngine.Lines;

namespace Plugin.Common.Slot.Common.LineModel
{
    internal class MultiLineProvider : DefaultLineModelProvider
    {
        private readonly int _enginesCount;
        private int _currentIndex;

        public ReadOnlyCollection<ILineModel> LineModels
        {
            get; private set;
        }

        public MultiLineProvider(int enginesCount)
        {
            _enginesCount = enginesCount;
        }

        public override ILineModel Create(SceneObject scene, IContentManager contentManager, IResourceNameConvention resourceConvention)
        {
            _scene = scene;
            _resourceConvention = resourceConvention;
            var list = new List<ILineModel>(_enginesCount);
            for (int i = 0; i < _enginesCount; i++)
            {
                // Must be set before loading and CreateModel, since GetFileName and
                // GetLinesWidthName both read it: engine 2 loads "lines_2" for a LineFile of
                // "lines" and reads its width from the width name with "_2" appended.
                _currentIndex = i;
                var lines = contentManager.Load<PolylineSheet>(GetFileName(resourceConvention.LineFile));
                var frameLines = contentManager.Load<PolylineSheet>(GetFileName(resourceConvention.FrameLineFile));
                var reelBounds = contentManager.Load<PolylineSheet>(GetFileName(resourceConvention.ReelBoundFileName));

                var model = CreateModel(lines, frameLines, reelBounds);
                list.Add(model);
            }
            // With enginesCount 0 the collection is empty.
            LineModels = new ReadOnlyCollection<ILineModel>(list);
            return null;
        }

        private string GetFileName(string name)
        {
            return name + "_" + _currentIndex;
        }

        protected override string GetLinesWidthName
        {
            get { return GetFileName(_resourceConvention.LinesWidthName);}
        }
    }
}
