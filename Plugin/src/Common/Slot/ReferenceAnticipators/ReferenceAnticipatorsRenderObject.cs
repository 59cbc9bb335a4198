/*
 * Draws every active anticipator record. One shared prototype object per icon is moved to each
 * record's position and drawn there, so a single scene object can appear on several reels in one
 * frame. The optimizer class lets objects that use the same video name share one decoder.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Video;

namespace Plugin.Common.Slot.ReferenceAnticipators
{
    internal class ReferenceAnticipatorsRenderObject : SceneObject
    {
        public List<ReferenceAnticipator> Anticipators { get; private set; }
        #region Constructors

        public ReferenceAnticipatorsRenderObject(Game game) : base(game, null)
        {
            Anticipators = new List<ReferenceAnticipator>();
        }
        #endregion

        #region SceneObject

        /// <summary>
        /// Returns false when there is nothing to draw. Otherwise it returns true if any drawn
        /// prototype interrupts the batch.
        /// </summary>
        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            if (Anticipators == null || Anticipators.Count == 0)
            {
                return false;
            }

            var result = false;
            foreach (var anrec in Anticipators)
            {
                var anticipator = anrec.Anticipator;
                if (anticipator != null)
                {
                    var prototype = anticipator;
                    // The prototype's position is overwritten for each record. Its final position
                    // is the last record drawn.
                    prototype.Model.Position = anrec.Position;

                    // The prototype is updated once for each record, so an icon shown on three
                    // reels is updated three times per frame.
                    prototype.Update(time, model, imageModel, null);
                    prototype.Draw(time, manager);
                    result |= prototype.IsInterruptBatch;
                }
            }
            return result;
        }
        #endregion
    }

    public static class SceneObjectsOptimizer
    {
        /// <summary>
        /// The first decoder seen for each video name is kept. Any later object with the same name
        /// has its own decoder disposed and is pointed at the kept one. For example, three objects
        /// playing the same video end up sharing one decoder.
        /// </summary>
        public static void RemoveDuplicatedDecoders(IEnumerable<SceneObject> objects)
        {
            var videoObjectsMap = new Dictionary<string, IVideoDecoder>();
            foreach (var obj in objects)
            {
                var sceneObjects = obj.FindByType<VideoSpriteSceneObject>();
                foreach (var o in sceneObjects)
                {
                    IVideoDecoder element;
                    if (!videoObjectsMap.TryGetValue(o.VideoName, out element))
                    {
                        videoObjectsMap.Add(o.VideoName, o.FrameSource.Decoder);
                        continue;
                    }
                    if (o.FrameSource.Decoder != element)
                    {
                        o.FrameSource.Decoder.DisposeIfNotNull();
                        o.FrameSource.Decoder = element;
                    }
                }
            }
        }
    }
}
