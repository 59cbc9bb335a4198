/*
 * Builds the timed action for the plus-one scatter effect. The icons' stopped entities animate,
 * the plus-one effect spawns at their centres and flies, the footer free-spins counter rises by
 * the icon count, and then the sound and entity animations stop. Initialise must run before
 * BuildAnimation, because it resolves the icon holder, footer text and sound and loads the
 * plus-one animation.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;

namespace Plugin.Common.Slot.Slot.Slot102
{
    internal class MoonlightSantaScatterAnimation
    {
        private readonly FooterComponent _footerComponent;
        private readonly PlusOneScatterAnimation _plusOneAnimation;
        
        private LoadContext _context;
        private SceneObject _iconHolder;
        private BaseSoundSceneObject _plusOneSound;
        private TextSceneObject _freeSpinsText;

        public MoonlightSantaScatterAnimation(FooterComponent footerComponent, PlusOneScatterAnimation plusOneAnimation)
        {
            _plusOneAnimation = plusOneAnimation;
            _footerComponent = footerComponent;
        }

        /// <summary>
        /// This is resolved through the context on each use, so it is valid only after Initialise.
        /// </summary>
        private ReelEngine ReelEngine => _context.GameEnvironment.ReelEngine;

        public void Initialise(LoadContext context)
        {
            _context = context;
            _iconHolder = _context.Scene.FindById<SceneObject>("icons_holder");
            _freeSpinsText = _footerComponent.Footer.Scene.FindById<TextSceneObject>("freespins_text");
            _plusOneSound = _context.SoundsScene.FindById<SceneObject>("plus_one_sound").Components.All[0] as BaseSoundSceneObject;
            
            _plusOneAnimation.Load(context);
        }

        public AbstractIntervalAction BuildAnimation(List<IconIndex> icons)
        {
            // Icons with no stopped entity at their reel and line are dropped, so there may be
            // fewer spawn positions than icons.
            List<Evtero.Entities.Entity> entities = icons
                .Select(icon => ReelEngine.GetStopedEntity(icon.Reel, icon.Line))
                .Where(entity => entity != null)
                .ToList();
            
            List<Vector2D> spawnPositions = entities.Select(GetPosition).ToList();

            // The new total is fixed when the action is built, not when it runs, and counts every
            // icon, including dropped ones. For example, footer text 5 with 3 icons gives 8.
            // int.Parse throws if the text is not a plain integer.
            int freeSpinsCount = int.Parse(_freeSpinsText.TextLineRenderer.Text) + icons.Count;
            
            // The steps run in sequence, so the counter changes after the fly animation and before
            // the stop animation.
            return new SequenceAction(new List<AbstractIntervalAction>
            {
                new FuncAction(() =>
                {
                    _plusOneSound.Play();
                    foreach (var entity in entities)
                    {
                        // Each entity is started under an empty animation name, and the final step
                        // stops it under the same name.
                        ReelEngine.StartAnimation(entity, string.Empty);
                    }
                }),
                _plusOneAnimation.BuildStartAnimation(spawnPositions),
                _plusOneAnimation.BuildFlyAnimation(),
                new FuncAction(() => _freeSpinsText.TextLineRenderer.Text = freeSpinsCount.ToString()),
                _plusOneAnimation.BuildStopAnimation(),
                new FuncAction(() =>
                {
                    _plusOneSound.Stop();
                    
                    foreach (var entity in entities)
                    {
                        ReelEngine.StopAnimation(entity, string.Empty);
                    }
                }),
            });
        }

        private Vector2D GetPosition(Evtero.Entities.Entity entity)
        {
            Vector2D iconSize = _context.GameEnvironment.ReelConfig.SymbolSize;
            Vector2D relative = entity.Get<Vector2D>(ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.Position));
            // Entity positions are relative to the icon holder, and adding half the symbol size
            // moves to the symbol centre. For example, holder (100,50), relative (0,200) and size
            // (120,120) give (160,310).
            return _iconHolder.Model.WorldPosition + relative + Vector2D.Divide(iconSize, 2);
        }
    }
}
