/*
 * Extends the symbol icon model with per-symbol render targets, blur effects taken from marker
 * children, per-reel static bonus icons and a fixed remapping of some icon indices onto other
 * symbols' render targets. The constructor collects render targets first. It then applies the
 * mapping, which reads those targets, and only then builds the bonus icons. Render targets are
 * exposed both by symbol index and by complex index, and each render target is registered as its
 * own state machine object.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.States;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot67
{
    public class Slot67IconModel : SymbolIconModel
    {
        private const string StateMachineFormat = "stm_{0}";
        private const string RenderTargetFormat = "rt_{0}";
        private const string BonusIconFormat = "bonus_{0}";
        private const string AnimatedAction = "play";
        private const string BlurPattern = @"blur_(?<radius>[0-7])";
        public const string StopState = "stop";
         
        /// <summary>
        /// Each row pairs an icon index with a symbol index whose render target it reuses. For
        /// example, icon 2 uses the target of symbol 13. ProcessMapping and TryGetMappedIcon both
        /// read this table.
        /// </summary>
        private readonly int[,] _iconMapping = new int[,]
                                                  {
                                                      {2, 13},
                                                      {3, 14},
                                                      {4, 15},
                                                      {5, 16},
                                                      {6, 17}
                                                  };
        private readonly int _reelCount;
        private readonly List<int> _bonusIds;
        private readonly IDictionary<int, SceneObject> _symbolRenderTargets;
        private readonly IDictionary<int, SceneObject> _complexRenderTargets;
        /// <summary>
        /// Maps each collected render target to itself, so callers can treat every render target as
        /// a state machine owner.
        /// </summary>
        private readonly IDictionary<SceneObject, SceneObject> _stateMachines;
        private SceneBuilder _sceneBuilder;
        /// <summary>
        /// Keyed by reel index. Only reels whose bonus object was found in the icon scene have an
        /// entry.
        /// </summary>
        private Dictionary<int, SceneObject> _bonusIcons;

        public Slot67IconModel(SceneObject iconsScene, SceneObject soundsScene, IIconNameConvention nameConvention,
            IList<Symbol> superSymbols, int reelCount, List<int> bonusIds, SceneBuilder sceneBuilder, params FastString[] animationNames)
            : base(iconsScene, soundsScene, nameConvention, superSymbols, animationNames)
        {
            _reelCount = reelCount;
            _bonusIds = bonusIds;
            _sceneBuilder = sceneBuilder;
            _complexRenderTargets = new Dictionary<int, SceneObject>();
            _symbolRenderTargets = new Dictionary<int, SceneObject>();
            _stateMachines = new Dictionary<SceneObject, SceneObject>();
            // The order matters. ProcessMapping looks up mapped symbols in the targets collected
            // here, and InitBonusIcons runs last.
            CollectRenderTargets(iconsScene, nameConvention);
            ProcessMapping();
            InitBonusIcons(iconsScene);
        }

        public IDictionary<int, SceneObject> SymbolRenderTargets { get { return _symbolRenderTargets; } }
        public IDictionary<SceneObject, SceneObject> StateMachines { get { return _stateMachines; } }

        public SceneObject GetComplexRenderTargetIcon(int index)
        {
            SceneObject result;
            // Returns null when no render target was registered for the complex index, instead of
            // throwing.
            _complexRenderTargets.TryGetValue(index, out result);
            return result;
        }

        public bool TryGetMappedIcon(int iconIndex, out int symbolIndex)
        {
            symbolIndex = -1;
            // GetUpperBound(0) + 1 is the row count of the mapping table. The first row whose icon
            // index matches wins. For example, 4 gives 15 and true, while 9 gives -1 and false.
            for (int i = 0; i < _iconMapping.GetUpperBound(0) + 1; i++)
            {
                if (iconIndex == _iconMapping[i, 0])
                {
                    symbolIndex = _iconMapping[i, 1];
                    return true;
                }
            }
            return false;
        }

        public new SceneObject Icon(int reelIndex, int iconIndex, bool animated)
        {
            // Bonus ids that are not animated get the static wrap built for that reel. The
            // dictionary indexer throws for a reel that had no bonus object in the scene. Every
            // other request goes to the base model, and reelIndex is not used there.
            if (_bonusIds.Contains(iconIndex) && !animated)
            {
                return _bonusIcons[reelIndex];
            }
            return base.Icon(iconIndex, animated, 0);
        }

        protected override SceneObject CreateAnimatedIconWrap(int index, SceneObject animatedIcon, FastString[] animationNames)
        {
            // The blur marker is turned into an effect before the base wrap is built around the
            // animated object.
            CreateBlurWrap(animatedIcon);
            return base.CreateAnimatedIconWrap(index, animatedIcon, animationNames);
        }

        protected override SceneObject CreateAnimatedSymbolWrap(Symbol symbol, SceneObject animatedSymbol, FastString[] animationNames)
        {
            CreateBlurWrap(animatedSymbol);
            return base.CreateAnimatedSymbolWrap(symbol, animatedSymbol, animationNames);
        }

        /// <summary>
        /// Looks through the object's components for the first one whose id matches the blur
        /// pattern, such as blur_3. It sets a Blur effect with that digit as the radius, which is 3
        /// here, and then releases the marker child. Only a single digit from 0 to 7 matches.
        /// Objects without a marker are left unchanged.
        /// </summary>
        private void CreateBlurWrap(SceneObject sceneObject)
        {
            var regex = new Regex(BlurPattern);
            GameComponent blured = null;
            foreach (GameComponent child in sceneObject.Components.All)
            {
                var id = child.Id;
                if (id != null)
                {
                    Match match = regex.Match(id.ToString());
                    if (match.Success)
                    {
                        var groupRadius = match.Groups["radius"];
                        sceneObject.Effect = new Blur(sceneObject.RenderSupport) { Radius = System.Convert.ToInt32(groupRadius.Value) };
                        blured = child;
                        // Stops at the first match, so any further markers stay in place and have
                        // no effect.
                        break;
                    }
                }
            }
            if (blured != null)
            {
                // The child is removed after the loop, not during it, so the component collection
                // is not changed while it is being enumerated.
                sceneObject.RemoveChild(blured, ComponentRemoveMode.Release);
            }
        }

        /// <summary>
        /// For each symbol, finds or builds one render target per symbol index. It first looks for
        /// an rt_ object named after the symbol's static icon name in the icons scene. If there is
        /// none, it builds the target from a stacked_anim template chosen by index, height and
        /// width. Symbols that share an index reuse the first target, and every symbol also
        /// registers it under its complex index.
        /// </summary>
        private void CollectRenderTargets(SceneObject iconsScene, IIconNameConvention nameConvention)
        {
            foreach (Symbol symbol in Symbols)
            {
                SceneObject symbolRenderTarget;
                _symbolRenderTargets.TryGetValue(symbol.Index, out symbolRenderTarget);
                if (symbolRenderTarget == null)
                {
                    string baseName = nameConvention.GetName(symbol.Index, true);
                    symbolRenderTarget = iconsScene.FindById<SceneObject>(string.Format(RenderTargetFormat, baseName));
                    if (symbolRenderTarget == null)
                    {
                        // The template path uses the symbol's index, then its height and width. A
                        // symbol with no template gets no render target at all and is skipped.
                        SceneResource template = iconsScene.ContentManager.Load<SceneResource>(string.Format("stacked_anim/icon_{0}_{1}x{2}.object", symbol.Index, symbol.Height, symbol.Width));
                        if (template == null)
                        {
                            continue;
                        }
                        symbolRenderTarget = _sceneBuilder.BuildSceneObject<SceneObject>("root", template);
                    }
                    // The play action is collected only when a target is first created, not again
                    // for symbols that reuse it.
                    CollectAction(symbolRenderTarget, AnimatedAction);
                    _symbolRenderTargets[symbol.Index] = symbolRenderTarget;
                    _stateMachines[symbolRenderTarget] = symbolRenderTarget;
                }
                _complexRenderTargets[symbol.ComplexIndex] = symbolRenderTarget;
            }
        }

        /// <summary>
        /// Points the complex index of each mapped icon at its symbol's render target, overwriting
        /// any target already collected for that index. The indexer throws if a mapped symbol index
        /// got no render target.
        /// </summary>
        private void ProcessMapping()
        {
            for (int i = 0; i < _iconMapping.GetUpperBound(0) + 1; i++)
            {
                _complexRenderTargets[_iconMapping[i, 0]] = _symbolRenderTargets[_iconMapping[i, 1]];
            }
        }

        private void InitBonusIcons(SceneObject iconsScene)
        {
            // Looks up bonus_0 to bonus_(reelCount-1) in the icons scene and wraps each one found
            // as a static icon for its reel.
            _bonusIcons = new Dictionary<int, SceneObject>(_reelCount);
            for (int i = 0; i < _reelCount; i++)
            {
                SceneObject icon = iconsScene.FindById<SceneObject>(string.Format(BonusIconFormat, i));
                if (icon != null)
                {
                    _bonusIcons[i] = CreateStaticIconWrap(i, icon);
                }
            }
        }
    }
}
