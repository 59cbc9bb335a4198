/*
 * Builds single minigame items on demand from a round scene resource instead of running a full
 * round. Create loads the resource once and makes a scene builder. CreateItem then builds a fresh
 * scene tree, detaches the requested item from it and puts it in a random default state. Restore
 * and StartSelectedAnimation do nothing.
 */
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Plugin.MiniGame;
using System;
using System.Linq;
using ValvoRix.Infrastructure;
using Slots.Common;
using Slots.Common.Plugin.Model;
using SceneObject = Evtero.Scene.SceneObject;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public class DynamicRound : Round
    {
        private SceneResource m_sceneResource;
        private SceneBuilder m_roundBuilder;
        public int CountSelection { get; set; }


        public DynamicRound(SlotsGame game, string path, XmlNode config)
            : base(game, path, config, 1, ConfigReaderType.Default)
        {
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {

        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
        }
        
        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            // The resource and sound manager are set only on the first call, while the builder is
            // replaced on every call.
            if (m_sceneResource == null)
            {
                m_sceneResource = contentManager.Load<SceneResource>(m_roundResourcePath, null);
                SoundManager = soundManager;
            }
            m_roundBuilder = new SceneBuilder(Game, contentManager);
        }

        internal RoundItem CreateItem(string itemId)
        {
            m_scene = m_roundBuilder.BuildSceneObject<SceneObject>(new FastString("root"), m_sceneResource);
            var item = Scene.FindById<SceneObject>(new FastString(itemId));
            // Removing with KeepComponentData detaches the item from the freshly built tree so it
            // stands alone before it is initialized.
            item.SceneParent.RemoveChild(item, ComponentRemoveMode.KeepComponentData);
            item.Initialize();
            // Next excludes the upper bound, so with three default states i is 0, 1 or 2.
            int i = StaticRandom.Instance.Next(0, m_configReader.DefaultStates.Count);
            item.StateMachine.PostEvent(new ParamEvent<FastString>(new FastString(m_configReader.DefaultStates[i].StateKey)));
            return new RoundItem(item, m_configReader.PrizeTextPattern, "btn");
        }
    }
}
