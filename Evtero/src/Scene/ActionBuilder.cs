/*
 * Builds the action tree recursively from each resource's type and properties. Along the way it
 * collects, in one shared list, the effect interfaces the tracks need. Every tween reads its start
 * value when it begins rather than when it is built, so a tween placed after another in a sequence
 * starts from where the first one left the object. Float, vector and colour values all pass
 * through SceneObjectFactory.ConvertValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Evtero.Actions;
using Evtero.Graphics;
using Evtero.Scene.Resource;
using Evtero.SceneV2.Resource;

namespace Evtero.Scene
{
    /// <summary>
    /// Turns animation descriptions into actions on a scene object. Kinds: "Sequence",
    /// "Parallel", "Repeat" (Times, forever when absent), "Wait", "MoveTo"/"MoveBy", "ScaleTo",
    /// "RotateTo", "FadeTo" (Alpha 0 to 1), "ColorTo", "Show", "Hide", "State" (posts Event to the
    /// object's state machine). Tweens take Duration (ms) and To/By, and start from the value the
    /// object has when they begin; "Target" names a child (by id) to act on instead.
    /// </summary>
    public class ActionBuilder
    {
        public AbstractIntervalAction BuildAction(SceneObject target, Animation animation)
        {
            return BuildActionAndEffectTypes(target, animation).Item1;
        }

        /// <summary>
        /// The action and the effect interfaces the object needs while it runs (colour and fade
        /// tracks need IColorModulation).
        /// </summary>
        public Tuple<AbstractIntervalAction, Type[]> BuildActionAndEffectTypes(SceneObject target, Animation animation)
        {
            // One effects list is shared by all tracks and their children, and AddEffect skips
            // duplicates, so each effect type appears once however many tracks need it.
            var effects = new List<Type>();
            var actions = new List<AbstractIntervalAction>();
            foreach (var track in animation.Tracks)
            {
                actions.Add(Build(target, track, effects));
            }
            // Every track goes into one ParallelAction, and the effect list is copied to an array
            // for the caller.
            return Tuple.Create<AbstractIntervalAction, Type[]>(new ParallelAction(actions), effects.ToArray());
        }

        public AbstractIntervalAction BuildAction(SceneObject target, ActionResource resource)
        {
            // A fresh effects list is passed and then dropped, so this overload reports no effect
            // types.
            return Build(target, resource, new List<Type>());
        }

        private AbstractIntervalAction Build(SceneObject target, ActionResource resource, List<Type> effects)
        {
            var props = resource.Properties;
            object targetId;
            // An unknown id falls back to the original target instead of failing. The chosen
            // target also becomes the target for every child built below.
            if (props.TryGetValue("Target", out targetId) && targetId != null)
            {
                target = target.FindById<SceneObject>(new FastString(targetId.ToString())) ?? target;
            }
            float duration = Get(props, "Duration", 0f);
            // The lambdas below capture this model object as it is at build time, not the
            // property.
            var model = target.Model;
            switch (resource.Type)
            {
                case "Sequence":
                    return new SequenceAction(BuildChildren(target, resource, effects));
                case "Parallel":
                    return new ParallelAction(BuildChildren(target, resource, effects));
                case "Repeat":
                {
                    // A single child is repeated as it is; several children are wrapped in a
                    // sequence so the whole run repeats as one unit.
                    var inner = resource.Children.Count == 1
                        ? Build(target, resource.Children[0], effects)
                        : new SequenceAction(BuildChildren(target, resource, effects));
                    // Times goes through the float reader and the cast truncates it, so 2.9
                    // repeats twice.
                    return props.ContainsKey("Times") ? new RepeatAction(inner, (int)Get(props, "Times", 1f)) : new RepeatAction(inner);
                }
                case "Wait":
                    return new EmptyAction(duration);
                case "MoveTo":
                    // Vector returns the converted To value as an object; Tween casts it to
                    // Vector2D, or uses default(T) when it is null.
                    return Tween(duration, () => model.Position, Vector(props, "To"), Vector2D.LinearInterpolation, v => model.Position = v);
                case "MoveBy":
                {
                    var by = (Vector2D)Vector(props, "By");
                    // The end is passed as null and worked out at the start: a start of (10, 5)
                    // with By (3, -2) moves to (13, 3).
                    return Tween(duration, () => model.Position, null, Vector2D.LinearInterpolation, v => model.Position = v, start => start + by);
                }
                case "ScaleTo":
                    return Tween(duration, () => model.Scale, Vector(props, "To"), Vector2D.LinearInterpolation, v => model.Scale = v);
                case "RotateTo":
                    // Angle uses the local float Lerp, and To defaults to 0.
                    return Tween(duration, () => model.Angle, Get(props, "To", 0f), Lerp, v => model.Angle = v);
                case "FadeTo":
                {
                    AddEffect(effects, typeof(IColorModulation));
                    // Alpha takes precedence over To, and 1 is used when both are absent.
                    float alpha = Get(props, "Alpha", Get(props, "To", 1f));
                    // The current alpha is read back from the colour's byte, so 128 starts the
                    // tween at about 0.502.
                    return Tween(duration, () => model.Color.A / 255f, alpha, Lerp, a =>
                    {
                        var color = model.Color;
                        // Clamping to 0..1 before scaling keeps an overshooting value from
                        // wrapping the byte; 0.5 gives 127 because the cast truncates 127.5.
                        color.A = (byte)(System.Math.Max(0f, System.Math.Min(1f, a)) * 255);
                        model.Color = color;
                    });
                }
                case "ColorTo":
                {
                    AddEffect(effects, typeof(IColorModulation));
                    object to;
                    // A missing To leaves null, which is passed to ConvertValue as it is.
                    props.TryGetValue("To", out to);
                    return Tween(duration, () => model.Color, SceneObjectFactory.ConvertValue(to, typeof(Color)), Color.LinearInterpolation, c => model.Color = c);
                }
                case "Show":
                    // Visibility is set on the object itself, not through its model.
                    return new FuncAction(() => target.Visible = true);
                case "Hide":
                    return new FuncAction(() => target.Visible = false);
                case "State":
                {
                    object name;
                    props.TryGetValue("Event", out name);
                    // Event is read at build time but turned into a string only when the action
                    // runs, using the invariant culture so numbers format the same everywhere.
                    return new FuncAction(() => target.PostStateMachineEvent(new FastString(Convert.ToString(name, CultureInfo.InvariantCulture))));
                }
                default:
                    // An unknown kind stops the whole build, because the exception passes out
                    // through every enclosing Build call.
                    throw new NotSupportedException("Unknown action kind: " + resource.Type);
            }
        }

        private List<AbstractIntervalAction> BuildChildren(SceneObject target, ActionResource resource, List<Type> effects)
        {
            var result = new List<AbstractIntervalAction>();
            foreach (var child in resource.Children)
            {
                result.Add(Build(target, child, effects));
            }
            return result;
        }

        /// <summary>
        /// A tween from the value at its beginning to the given end (or to one worked out from the
        /// start).
        /// </summary>
        private static AbstractIntervalAction Tween<T>(float duration, Func<T> current, object end, Func<T, T, float, T> interpolate,
            Action<T> apply, Func<T, T> endFromStart = null)
        {
            // The start value is a placeholder default here; Beginning replaces it, and for By
            // tweens it replaces the end as well.
            var action = new InterpolateAction<T>().WithParameters(duration, default(T), end != null ? (T)end : default(T), interpolate);
            action.Beginning += () =>
            {
                // Reading the start here rather than at build time uses whatever value the object
                // holds at the moment the tween begins.
                action.StartValue = current();
                if (endFromStart != null)
                {
                    action.EndValue = endFromStart(action.StartValue);
                }
            };
            // apply receives each interpolated value and writes it back to the model.
            action.ValueChange += apply;
            return action;
        }

        private static float Lerp(float from, float to, float amount)
        {
            return from + (to - from) * amount;
        }

        private static void AddEffect(List<Type> effects, Type type)
        {
            if (!effects.Contains(type))
            {
                effects.Add(type);
            }
        }

        private static float Get(Dictionary<string, object> props, string key, float fallback)
        {
            object value;
            // A key that is present but null also gets the fallback; any other value must convert
            // to float.
            return props.TryGetValue(key, out value) && value != null
                ? (float)SceneObjectFactory.ConvertValue(value, typeof(float))
                : fallback;
        }

        private static object Vector(Dictionary<string, object> props, string key)
        {
            object value;
            props.TryGetValue(key, out value);
            // A missing key passes null to ConvertValue.
            return SceneObjectFactory.ConvertValue(value, typeof(Vector2D));
        }
    }
}
