// Left out of the build: its two classes stand in Plugin.Common.Slot.RespinsSlot, with other bodies
// than the Slot100 classes of the same names (Common/Slot/Slot/Slot100/), and they need FeatureAnimation,
// SequenceRespinAnimationBuilder, JabActionsFactory and IFeatureResponsParser, which the tree lacks.
// Nothing calls them. Its third class, JackAndBeanRespinsAnimationComponent, builds from Slot100/.
using Evtero.Actions;
using Plugin.Common.Slot.RespinsSlot;
using Plugin.Common.Slot.Slot.Slot100;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.Responces;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.RespinsSlot
{
    /// <summary>
    /// Feature animation built from named sprites of the given scene object; its feature move is a
    /// MoveBy made from 0 and an offset of -1080 on Y.
    /// </summary>
    class JackAndBeanRespinFeatureAnimation : FeatureAnimation
    {
        private readonly JackAndBeanSlotParams _parameters;

        /// <summary>
        /// The first base argument is a lambda that ignores its microseconds parameter and looks up
        /// the feature sprite each time it is called, while the other four sprites are looked up
        /// once here. The feature text sprite is searched inside the root scene object child, not
        /// in sceneObject itself.
        /// </summary>
        public JackAndBeanRespinFeatureAnimation(Evtero.Scene.SceneObject sceneObject, JackAndBeanSlotParams parameters)
            : base(microseconds => sceneObject.FindChild<AnimatedSprite>(parameters.ResourceConvention.FeatureName), 
            sceneObject.FindChild<AnimatedSprite>(parameters.ResourceConvention.FreeSpinsIntroName),
            sceneObject.FindChild<AnimatedSprite>(parameters.ResourceConvention.FreeSpinsOutroName),
            sceneObject.FindChild<AnimatedSprite>(parameters.ResourceConvention.FreeSpinsToFeatureName),
            sceneObject.FindChild<AnimatedSprite>(parameters.ResourceConvention.RootSceneObjectName).FindChild<AnimatedSprite>(parameters.ResourceConvention.FeatureTextAnimationName)
            )
        {
            _parameters = parameters;
        }

        protected override MoveBy CreateFeatureMove()
        {
            return new MoveBy(0.0f, new Evtero.Vector2D(0.0f, -1080f));
        }
    }

    /// <summary>
    /// Respin animation builder whose frozen-icon step comes from the response's jab spin result
    /// and whose after-spin event only invokes the plan's finish callback.
    /// </summary>
    internal class JackAndBeanRespinsAnimationBuilder : SequenceRespinAnimationBuilder
    {
        private readonly JackAndBeanSlotParams _parameters;

        public JackAndBeanRespinsAnimationBuilder(ReelsEngine.BaseGame.BaseActionPlanBuilder actionPlanBuilder, RespinsAnimationContext context, FeatureAnimation featureAnimation, IFeatureResponsParser<SpinResponse> features, JackAndBeanSlotParams resourceConvention)
            : base(actionPlanBuilder, context, featureAnimation, features)
        {
            _parameters = resourceConvention;
        }

        /// <summary>
        /// Returns null when the response has no jabSpinResult; otherwise it passes the wild
        /// positions, the incoming action, the slot params and the response's jab columns to
        /// JabActionsFactory.
        /// </summary>
        protected override AbstractIntervalAction CreateFrozenIconAction(AbstractIntervalAction action, SpinResponse response, ISpinConfig config)
        {
            var jabSpinResult = response.jabSpinResult;
            if (jabSpinResult != null)
            {
                return JabActionsFactory.CreateFrozenIconAction(jabSpinResult.wildPositions, action, _parameters, response.jabColumns);
            }
            return null;
        }

        protected override void ApplyAfterSpinEvent(SpinResponse spinResponse, AbstractIntervalAction actionPlan, ISpinConfig config)
        {
            // The callback is copied to a local and null-checked, so a plan without an OnFinished
            // handler is skipped; it is called with null, and spinResponse and config are not
            // used.
            var callback = actionPlan.OnFinished;
            if (callback != null)
            {
                callback(null);
            }
        }
    }
}
