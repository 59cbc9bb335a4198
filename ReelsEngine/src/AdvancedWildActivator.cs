/*
 * Plays wild-symbol animations on per-reel sets of wild scene objects, keyed by reel and then by a
 * variant picked in GetWildIndex. Start attaches a wild to the icon holder on its first use, moves
 * it to the icon's row and posts animation events to a named child. Stop posts "default" to the
 * same child. Start and Stop both act only for listed wild icon indexes above zero on an in-range
 * reel, and both shift the index up by one before naming the child. AnimationDuration reads a
 * state's enter-action duration, and subclasses hook in through OnStarted, OnStoped and
 * SetIconDrawOrder.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;

namespace ReelsEngine
{
    public class AdvancedWildActivator : IReelAnimationActivator
    {
        /// <summary>
        /// Sentinel animation number: when it is passed, the "cycle" state is used instead of a
        /// convention name, and Start keeps the wild's current position.
        /// </summary>
        public static int CycleAnimation = int.MaxValue;
        /// <summary>
        /// First index is the reel, second is the wild variant chosen by GetWildIndex; a reel entry
        /// may be null.
        /// </summary>
        protected SceneObject[][] _wilds;
        protected IReelAnimationNameConvention _nameConvention;
        protected readonly IEnumerable<IconDescr> _wildIndexes;
        protected Vector2D _symbolSize;
        protected SceneObject _animIconHolder;

        /// <summary>
        /// A null convention falls back to WildNameConvention; symbol size and icon holder stay at
        /// their defaults here, and only the second constructor sets them after chaining to this
        /// one.
        /// </summary>
        public AdvancedWildActivator(SceneObject[][] wilds, IReelAnimationNameConvention nameConvention, IEnumerable<IconDescr> wildIndexes)
        {
            if (nameConvention == null)
            {
                nameConvention = new WildNameConvention();
            }
            _wilds = wilds;
            _nameConvention = nameConvention;
            _wildIndexes = wildIndexes;
        }

        public AdvancedWildActivator(SceneObject[][] wilds, Vector2D symbolSize, SceneObject animIconHolder, IEnumerable<IconDescr> wildIndexes, IReelAnimationNameConvention nameConvention)
			: this(wilds, nameConvention, wildIndexes)
        {
            _symbolSize = symbolSize;
            _animIconHolder = animIconHolder;
        }

        public ReelEngine Engine { get; set; }

        /// <summary>
        /// Removes every non-null wild from its scene parent with RemoveFromTree; null reels, null
        /// entries and wilds without a parent are skipped.
        /// </summary>
        public void Deinitialize()
        {
            for (int i = 0; i < _wilds.Length; i++)
            {
                if (_wilds[i] != null)
                {
                    for (int j = 0; j < _wilds[i].Length; j++)
                    {
                        var iconObject = _wilds[i][j];
                        if (iconObject != null)
                        {
                            var parent = iconObject.SceneParent;

                            if (parent != null)
                            {
                                parent.RemoveChild(iconObject, ComponentRemoveMode.RemoveFromTree);
                            }
                        }
                    }
                }
            }
        }

        protected virtual void OnStarted(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
        }

        protected virtual void OnStoped(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
        }

        /// <summary>
        /// A positive index picks variant 0 and zero or less picks variant 1, falling back to 0
        /// when the reel has one variant; for example, index 0 with two variants gives 1, and with
        /// one variant gives 0.
        /// </summary>
        protected virtual int GetWildIndex(SceneObject[] wilds, int iconIndex, int iconPosition)
        {
            int wildIndex = iconIndex > 0 ? 0 : 1;
            return wildIndex < wilds.Length ? wildIndex : 0;
        }

        protected virtual void SetIconDrawOrder(int iconIndex, SceneObject iconObject)
        {
        }

        public virtual void Start(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            if (_wildIndexes.Any(p => p.IconIndex == iconIndex) && reelNum < _wilds.Length && iconIndex > 0)
            {
                // Child names and suffixes use the index plus one, so with WildNameConvention icon
                // 3 and animation 2 target "icon_4" and "wild2_4"; SetIconDrawOrder still receives
                // the unshifted index.
                iconIndex++;
                var animationName = animationNum == CycleAnimation ?
                    FastString.Make("cycle") : _nameConvention.GetStartStateName(animationNum);
                if (_wilds[reelNum] == null)
                {
                    return;
                }
                int wildIndex = GetWildIndex(_wilds[reelNum], iconIndex, iconPosition);

                var wild = _wilds[reelNum][wildIndex];
 
                if (wild != null)
                {
                    // An uninitialized wild has not been attached yet, so it is added under the
                    // icon holder before its draw order is set.
                    if (!wild.IsInitialized)
                    {
                        _animIconHolder.AddChild(wild);
                        SetIconDrawOrder(iconIndex - 1, wild);
                    }

                    if (animationNum != CycleAnimation)
                    {
                        // Puts the wild on the icon's row, keeping X; for example, a symbol height
                        // of 150 at position 2 gives Y 300.
                        var iconY = _symbolSize.Y * iconPosition;
                        wild.Model.Position = 
                            new Vector2D(wild.Model.Position.X, iconY);
                    }

                    var iconObject = wild.FindById<SceneObject>(_nameConvention.GetIconName(iconIndex));

                    if (iconObject != null)
                    {
                        // Resets the child to default, then posts the shared animation name and
                        // the same name with the shifted index as a suffix.
                        iconObject.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
                        iconObject.StateMachine.PostEvent(new ParamEvent<FastString>(animationName));
                        iconObject.StateMachine.PostEvent(new ParamEvent<FastString>(animationName + "_" + iconIndex));
                    }
                }

                // Runs even when the chosen wild is null, and receives the shifted icon index.
                OnStarted(reelNum, iconPosition, iconIndex, animationNum);
            }
        }

        public virtual void Stop(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            if (_wildIndexes.Any(p => p.IconIndex == iconIndex) && reelNum < _wilds.Length && iconIndex > 0)
            {
                iconIndex++;
                if (_wilds[reelNum] == null)
                {
                    return;
                }
                int wildIndex = GetWildIndex(_wilds[reelNum], iconIndex, iconPosition);

                var wild = _wilds[reelNum][wildIndex];
                if (wild != null)
                {
                    var child = wild.FindById<SceneObject>(_nameConvention.GetIconName(iconIndex));
                    if (child != null)
                    {
                        child.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
                    }
                }

                OnStoped(reelNum, iconPosition, iconIndex, animationNum);
            }
        }

        /// <summary>
        /// Unlike Start, this skips the above-zero check. It reads only variant 0 of the reel, or
        /// of the first non-null reel when this reel's entry is null, and LINQ First throws if
        /// every reel is null.
        /// </summary>
        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (_wildIndexes.Any(p => p.IconIndex == iconIndex))
            {
                var animationName = animationNumber == CycleAnimation ?
                    FastString.Make("cycle") : _nameConvention.GetStartStateName(animationNumber);

                if (reelNumber < _wilds.Length)
                {
                    iconIndex++;
                    var wildArray = _wilds[reelNumber] ??
                                    _wilds.First(w => w != null);
                    if (wildArray != null)
                    {
                        var icon = wildArray[0].FindById<SceneObject>(
                            _nameConvention.GetIconName(iconIndex));

                        // With no child of that name, the wild itself is searched for the state.
                        if (icon == null)
                            icon = wildArray[0];

                        if (icon != null)
                        {
                            // The plain animation state wins over the index-suffixed one; 0 is
                            // returned when neither exists.
                            var state = icon.StateMachine.FindStateById<State>(animationName)
                                     ?? icon.StateMachine.FindStateById<State>(animationName + "_" + iconIndex);
                            if (state != null)
                            {
                                return state.EnterAction.Duration;
                            }
                        }
                    }
                }
            }

            return 0f;
        }
    }
}
