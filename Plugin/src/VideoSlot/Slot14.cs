/*
 * Builds the anticipation effect for a reel slot whose lines come from "slot/lines_config35.json".
 * For each reel, eight light sprites are attached to that reel's frame placeholder. They are split
 * into two groups that flash in turn, driven by two tween animations, and the groups alternate
 * forever. Only the anticipation entry for the bonus icon gets these light sequences. The other
 * entries get none. Init also hides the two free-spin frame sprites once the base scene is loaded.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.VideoSlot
{
    public class Slot14 : SlotCustomLines
    {
        /// <summary>
        /// Anticipation id that receives the reel light sequences in InitAnticipator; every other
        /// id gets null.
        /// </summary>
        private const int BONUS_ICON_ID = 0;

        public Slot14(SlotsGame game, IContentManager commonContentManager) : base(game, commonContentManager, "slot/lines_config35.json")
        {
        }

        public override void Init(string packageName, int gameSubTypeId)
        {
            base.Init(packageName, gameSubTypeId);
            // Runs after base.Init because the scene, and so these sprites, only exist once the
            // base has loaded it.
            Scene.FindById<SceneObject>("framefree1.sprite").Visible = false;
            Scene.FindById<SceneObject>("framefree2.sprite").Visible = false;
        }

        /// <summary>
        /// Reels are numbered from 1 here so the number matches the "frame{i}.placeholder" ids and
        /// the sprite file names.
        /// </summary>
        protected override Dictionary<int, AnticipationItem> InitAnticipator(SceneObject scene, IContentManager cm)
        {
            var game = m_game;
            var reelsAnticipationSeq = new List<AbstractAction>(Slot.ReelsCount);
            var anim1 = cm.Load<Animation[]>("slot/shine1.tween")[0];
            var anim2 = cm.Load<Animation[]>("slot/shine2.tween")[0];
            var actionBuilder = new ActionBuilder();
            
            for (var i = 1; i <= Slot.ReelsCount; i++)
            {
                var isLastReel = i == Slot.ReelsCount;
                // Picks the sprite set for the reel: reels 2, 3 and 4 share set 2, and the others
                // use their own number. For example, reel 1 gives "slot/_i_frame11.spr" and so on,
                // reel 3 gives "_i_frame23.spr", and reel 5 gives "_i_frame53.spr".
                var alignment = i > 1 && i < 5 ? 2 : i;
                var spr = scene.FindById<SceneObject>(string.Format("frame{0}.placeholder", i));
                var actions1 = new List<AbstractIntervalAction>(4);
                var actions2 = new List<AbstractIntervalAction>(4);
                AbstractIntervalAction action;

                // The sprites come in pairs per corner or side alignment (0 to 3). The first of
                // each pair follows anim1 into actions1 and the second follows anim2 into
                // actions2, so each group lights one sprite at every position.
                spr.AddChild(InitLightsSprite(string.Format("slot/_i_frame{0}3.spr", alignment), 0, anim1, actionBuilder, out action, game, cm));
                actions1.Add(action);
                spr.AddChild(InitLightsSprite(string.Format("slot/_i_frame{0}4.spr", alignment), 0, anim2, actionBuilder, out action, game, cm));
                actions2.Add(action);
                // The last reel passes true so its bottom pair is centred horizontally instead of
                // right-aligned.
                spr.AddChild(InitLightsSprite(string.Format("slot/_i_frame{0}1.spr", alignment), 1, anim1, actionBuilder, out action, game, cm, isLastReel));
                actions1.Add(action);
                spr.AddChild(InitLightsSprite(string.Format("slot/_i_frame{0}2.spr", alignment), 1, anim2, actionBuilder, out action, game, cm, isLastReel));
                actions2.Add(action);
                spr.AddChild(InitLightsSprite(string.Format("slot/_i_frame{0}5.spr", alignment), 2, anim1, actionBuilder, out action, game, cm));
                actions1.Add(action);
                spr.AddChild(InitLightsSprite(string.Format("slot/_i_frame{0}6.spr", alignment), 2, anim2, actionBuilder, out action, game, cm));
                actions2.Add(action);
                spr.AddChild(InitLightsSprite(string.Format("slot/_i_frame{0}7.spr", alignment), 3, anim1, actionBuilder, out action, game, cm));
                actions1.Add(action);
                spr.AddChild(InitLightsSprite(string.Format("slot/_i_frame{0}8.spr", alignment), 3, anim2, actionBuilder, out action, game, cm));
                actions2.Add(action);

                // Each reel plays all anim1 lights together, then all anim2 lights, and the
                // RepeatAction loops that pair with no end.
                reelsAnticipationSeq.Add(
                    new RepeatAction(
                        new SequenceAction(
                            new ParallelAction(actions1),
                            new ParallelAction(actions2)
                        )
                    )
                );
            }

            var result = new Dictionary<int, AnticipationItem>();
            foreach (int id in AnticipationIndexes)
            {
                result.Add(
                    id,
                    new AnticipationItem(Configuration, game, cm, scene, id, 5, id == BONUS_ICON_ID ? reelsAnticipationSeq : null)
                );
            }
            return result;
        }

        /// <summary>
        /// Returns a sprite that is hidden except while its built action runs, and hands that
        /// action back through the out parameter.
        /// </summary>
        private SpriteSceneObject InitLightsSprite(string name, int alignment, Animation anim, ActionBuilder actionBuilder, out AbstractIntervalAction action,
                                                   SlotsGame game, IContentManager cm, bool oddHAlignment = false)
        {
            var spr = new SpriteSceneObject(game, cm, name);

            // Initialize must come first, because the current frame's dimension is read from the
            // loaded sprite sheet to size the model.
            spr.Initialize();
            Size sprSize = spr.Sprite.SpriteFrameSheet[spr.Sprite.Frame].Dimension;
            spr.Model.Size = new Size(sprSize.Width, sprSize.Height);
            // Alignment values outside 0 to 3 leave the model's existing position alignment
            // unchanged.
            switch (alignment)
            {
                case 0:
                    spr.Model.HPositionAlignment = HAlignment.Left;
                    spr.Model.VPositionAlignment = VAlignment.Top;
                    break;
                case 1:
                    spr.Model.HPositionAlignment = oddHAlignment ? HAlignment.Center : HAlignment.Right;
                    spr.Model.VPositionAlignment = VAlignment.Bottom;
                    break;
                case 2:
                    spr.Model.HPositionAlignment = HAlignment.Left;
                    spr.Model.VPositionAlignment = VAlignment.Center;
                    break;
                case 3:
                    spr.Model.HPositionAlignment = HAlignment.Right;
                    spr.Model.VPositionAlignment = VAlignment.Center;
                    break;
            }

            Utils.SetVisibility(spr, false);
            action = Utils.BuildAction(spr, anim, actionBuilder, game);
            // Visibility is tied to the action's lifetime, so a light shows only while its tween
            // plays.
            action.Beginning += () => Utils.SetVisibility(spr, true);
            action.Done += () => Utils.SetVisibility(spr, false);
            return spr;
        }
    }
}
