/*
 * Static helpers shared by the plugin's scenes. The settable global state (CoordinateSystem,
 * NeedFixPosition, IsIPad) is assigned by callers and read by the centering, border and
 * position-fix helpers below. Button helpers either hook an AbstractButton's Up event or make a
 * plain scene object touchable over its full size, and the fire-once helpers wrap a callback in a
 * handler that unsubscribes itself before running. Game-control and mouse-wheel helpers forward to
 * GameControlsProvider.Instance.Manager and do nothing when it is null; the rest copy geometry,
 * format collections for logging, parse hex colours, fit text and run one-shot timers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Scene.Widgets;
using Evtero.SceneV2.Widgets;
using Plugin.GameControls;

namespace Plugin
{
    public static class Utils
    {
        public const int FooterDrawOrder = 1000;

        /// <summary>
        /// Logical screen rectangle read by CenterScene, CenterSceneFullPosition, NeedToCutBorders
        /// and FixSlotCoordinateSystemPosition; it must be assigned before those are used.
        /// </summary>
        public static Rectangle CoordinateSystem
        {
            get;
            set;
        }

        /// <summary>
        /// When true, FixSlotCoordinateSystemPosition shifts objects left by CoordinateSystem.Left.
        /// </summary>
        public static bool NeedFixPosition
        {
            get; set;
        }

        public static bool IsIPad
        {
            get; set;
        }

        public static void SetVisibility(SceneObject obj, bool visible)
        {
            obj.Active = visible;
            obj.Visible = visible;
        }

        /// <summary>
        /// Pairs touchability with a state-machine event so the object's state follows the enable
        /// flag; the posted event name depends on enable.
        /// </summary>
        public static void EnableControl(this SceneObject sceneObject, bool enable)
        {
            sceneObject.IsTouchable = enable;
            sceneObject.StateMachine.PostEvent(new ParamEvent<FastString>(enable ? "up" : "dis"));
        }

        /// <summary>
        /// Returns the container itself when it is a sound object, otherwise the first sound object
        /// FindByType finds for it, or null when there is none or the container is null.
        /// </summary>
        public static BaseSoundSceneObject GetSound(this SceneObject container)
        {
            if (container == null)
            {
                return null;
            }
            var so = container as BaseSoundSceneObject;
            if (so != null)
            {
                return so;
            }
            return container.FindByType<BaseSoundSceneObject>().FirstOrDefault();
        }

        /// <summary>
        /// Replaces any effect already on mainScene instead of merging with it, unlike the
        /// extension BuildAction, which keeps existing effect interfaces.
        /// </summary>
        public static void AddColorModultnEffect(SceneObject mainScene, Slots.Common.SlotsGame game)
        {
            var effect = new ColorModulation(game.RenderSupport);
            effect.TextureFunction = TextureFunction.Modulate;
            mainScene.Effect = effect;
        }

        /// <summary>
        /// Builds the animation's action together with the effect interfaces it needs. If the
        /// object already has an effect, a new one is created that implements the new types first
        /// and the existing interfaces after them, so earlier effect features are kept; duplicate
        /// types are not removed from the combined array.
        /// </summary>
        public static AbstractIntervalAction BuildAction(this SceneObject targetScObj, Animation targetAnimation, ActionBuilder actionBuilder, Evtero.Game game)
        {
            var resp = actionBuilder.BuildActionAndEffectTypes(targetScObj, targetAnimation);
            if (targetScObj.Effect != null)
            {
                var existiedTypes = targetScObj.Effect.GetImplementedInterfaces();
                var types = new Type[existiedTypes.Length + resp.Item2.Length];
                resp.Item2.CopyTo(types, 0);
                existiedTypes.CopyTo(types, resp.Item2.Length);
                targetScObj.Effect = game.EffectRegistrator.CreateEffect(types);
            }
            else
            {
                targetScObj.Effect = game.EffectRegistrator.CreateEffect(resp.Item2);
            }
            return resp.Item1;
        }

        /// <summary>
        /// Unlike the extension overload, this ignores any current effect and replaces it with one
        /// built from the animation's types plus the given effect type appended last.
        /// </summary>
        public static AbstractIntervalAction BuildAction(SceneObject targetScObj, Animation targetAnimation, ActionBuilder actionBuilder, Slots.Common.SlotsGame game, Type effect)
        {
            var resp = actionBuilder.BuildActionAndEffectTypes(targetScObj, targetAnimation);
            var types = new Type[resp.Item2.Length + 1];
            Array.Copy(resp.Item2, types, resp.Item2.Length);
            types[resp.Item2.Length] = effect;
            targetScObj.Effect = game.EffectRegistrator.CreateEffect(types);
            return resp.Item1;
        }

        /// <summary>
        /// Looks the object up by id; when it isn't found nothing is wired and null is returned.
        /// </summary>
        public static SceneObject BuildButton(string key, SceneObject scene, Action touch = null, bool autoUnsubscribe = false)
        {
            SceneObject btn = scene.FindById<SceneObject>(key);
            if (btn != null)
            {
                BuildButton(btn, touch, autoUnsubscribe);
            }
            return btn;
        }

        /// <summary>
        /// A real button gets touch hooked to its Up event and keeps its own touch area; any other
        /// scene object is made touchable over its whole model size and touch is hooked to Touch.
        /// With autoUnsubscribe the handler removes itself after its first call.
        /// </summary>
        public static void BuildButton(this SceneObject btn, Action touch = null, bool autoUnsubscribe = false)
        {
            var trueBtn = btn as Evtero.Scene.Widgets.AbstractButton;
            if (trueBtn != null)
            {
                if (touch != null)
                {
                    if (autoUnsubscribe)
                    {
                        // Declared as null first so the lambda can refer to itself when it
                        // unsubscribes.
                        Action<Evtero.Scene.Widgets.AbstractButton, Touch, Touch> touchLoc = null;
                        touchLoc = (a, b, c) =>
                        {
                            touch();
                            // Removal comes after touch, so if touch throws the handler stays
                            // subscribed.
                            trueBtn.Up -= touchLoc;
                        };
                        trueBtn.Up += touchLoc;
                    }
                    else
                    {
                        trueBtn.Up += (b, t1, t2) => touch();
                    }
                }
                // Early return keeps a real button's own touch area from being overwritten below.
                return;
            }
            var size = btn.Model.Size;
            btn.IsTouchable = true;
            // Touch area is in local coordinates from 0,0 to the model size; the size is read
            // once, so a later resize does not update it.
            btn.TouchableArea = new Rectangle(0, 0, size.Width, size.Height);
            if (touch != null)
            {
                if (autoUnsubscribe)
                {
                    Action<SceneObject, Touch>touchLoc = null;
                    touchLoc = (a, b) =>
                    {
                        touch();
                        btn.Touch -= touchLoc;
                    };
                    btn.Touch += touchLoc;
                }
                else
                {
                    btn.Touch += (s, t) => touch();
                }
            }
        }

        /// <summary>
        /// Same as the plain-object path above, but the sender and touch are passed through, and
        /// AbstractButton gets no special handling.
        /// </summary>
        public static void BuildButton(SceneObject btn, Action<SceneObject, Touch> touch, bool autoUnsubscribe = false)
        {
            var size = btn.Model.Size;
            btn.IsTouchable = true;
            btn.TouchableArea = new Rectangle(0, 0, size.Width, size.Height);
            if (touch != null)
            {
                if (autoUnsubscribe)
                {
                    Action<SceneObject, Touch> touchLoc = null;
                    touchLoc = (s, t) =>
                        {
                            touch(s, t);
                            btn.Touch -= touchLoc;
                        };
                    btn.Touch += touchLoc;
                }
                else
                {
                    // Without autoUnsubscribe the caller's own delegate is added, so the caller
                    // can later remove it with the same reference.
                    btn.Touch += touch;
                }
            }
        }

        #region "Helpers for using 'remove after used' on events"

        /// <summary>
        /// Each overload makes a handler that calls unSubscribe on itself before perform, so
        /// perform runs at most once even if it raises the same event again; the event's arguments
        /// are ignored. Usage: SubscribeFireOnceEvent(h =&gt; x.Done += h, h =&gt; x.Done -= h,
        /// onDone).
        /// </summary>
        public static void SubscribeFireOnceEvent(Action<EventHandler> subscribe, Action<EventHandler> unSubscribe, Action perform)
        {
            EventHandler action = null;
            action = (a, b) =>
            {
                unSubscribe(action);
                perform();
            };
            subscribe(action);
        }

        /// <summary>
        /// Same pattern for events typed as a parameterless Action.
        /// </summary>
        public static void SubscribeFireOnceEvent(Action<Action> subscribe, Action<Action> unSubscribe, Action perform)
        {
            Action action = null;
            action = () =>
            {
                unSubscribe(action);
                perform();
            };
            subscribe(action);
        }

        /// <summary>
        /// The generic overloads match one-, two- and three-argument Action events; their arguments
        /// are discarded.
        /// </summary>
        public static void SubscribeFireOnceEvent<T>(Action<Action<T>> subscribe, Action<Action<T>> unSubscribe, Action perform)
        {
            Action<T> action = null;
            action = a =>
            {
                unSubscribe(action);
                perform();
            };
            subscribe(action);
        }

        public static void SubscribeFireOnceEvent<T1, T2>(Action<Action<T1, T2>> subscribe, Action<Action<T1, T2>> unSubscribe, Action perform)
        {
            Action<T1, T2> action = null;
            action = (a, b) =>
                         {
                             unSubscribe(action);
                             perform();
                         };
            subscribe(action);
        }

        public static void SubscribeFireOnceEvent<T1, T2, T3>(Action<Action<T1, T2, T3>> subscribe, Action<Action<T1, T2, T3>> unSubscribe, Action perform)
        {
            Action<T1, T2, T3> action = null;
            action = (a, b, c) =>
                         {
                             unSubscribe(action);
                             perform();
                         };
            subscribe(action);
        }

        #endregion

        #region Manipulating IGameControlsManager button handlers: Add<>(), Remove<>()

        /// <summary>
        /// Registers btn for gameBtnId with the controls manager; when no manager is set the call
        /// is skipped and is not replayed later.
        /// </summary>
        public static void AddGameControlHandler(this Evtero.SceneV2.Widgets.AbstractButton btn, GameButton gameBtnId)
        {
            IGameControlsManager manager = GameControlsProvider.Instance.Manager;
            if (manager != null)
            {
                manager.AddGameButtonListener(btn, gameBtnId);
            }
        }

        /// <summary>
        /// A press held at least longPressTime (touch time, ms) calls onLongPress, a shorter one or
        /// a click from a game controller calls onPress; both run on the given context. The owner
        /// is the object that keeps the button.
        /// </summary>
        public static void AddBtnPressHandlers(this Evtero.SceneV2.Widgets.AbstractButton btn, long longPressTime, Action onLongPress, Action onPress, System.Threading.SynchronizationContext context, object owner)
        {
            // Shared by both handlers: Up records whether this press was long, and Clicked reads
            // it to skip the short-press callback for the same press. This works only when Up is
            // raised before Clicked for a touch; a Clicked without a preceding Up sees the last
            // stored value.
            bool isLongPress = false;
            btn.Up += (button, touch, upTouch) =>
            {
                // Example: longPressTime 500 with touch times 1000 and 1600 gives 600 ≥ 500, a
                // long press; a shorter press writes false.
                isLongPress = upTouch.Time - touch.Time >= longPressTime;
                if (isLongPress)
                {
                    context.Post(state => onLongPress(), owner);
                }
            };
            btn.Clicked += () =>
            {
                if (isLongPress)
                {
                    // Cleared so the next Clicked, such as one from a game controller, counts as a
                    // short press.
                    isLongPress = false;
                    return;
                }
                context.Post(state => onPress(), owner);
            };
        }

        /// <summary>
        /// These removal overloads, like the add overloads, forward to the manager and do nothing
        /// when it is null.
        /// </summary>
        public static void RemoveGameControlHandler(Evtero.SceneV2.Widgets.AbstractButton btn, GameButton gameBtnId)
        {
            IGameControlsManager manager = GameControlsProvider.Instance.Manager;
            if (manager != null)
            {
                manager.RemoveGameButtonListener(btn, gameBtnId);
            }
        }

        public static void RemoveGameControlHandler(Evtero.SceneV2.Widgets.AbstractButton btn)
        {
            IGameControlsManager manager = GameControlsProvider.Instance.Manager;
            if (manager != null)
            {
                manager.RemoveGameButtonListener(btn);
            }
        }

        /// <summary>
        /// Listener variant: takes an Action&lt;bool&gt; instead of a widget and is bound to a game
        /// button through the same manager.
        /// </summary>
        public static void AddGameControlHandler(Action<bool> listener, GameButton gameBtnId)
        {
            IGameControlsManager manager = GameControlsProvider.Instance.Manager;
            if (manager != null)
            {
                manager.AddGameButtonListener(listener, gameBtnId);
            }
        }

        public static void RemoveGameControlHandler(Action<bool> listener, GameButton gameBtnId)
        {
            IGameControlsManager manager = GameControlsProvider.Instance.Manager;
            if (manager != null)
            {
                manager.RemoveGameButtonListener(listener, gameBtnId);
            }
        }

        /// <summary>
        /// Clears the listeners of one game button; the overload below clears them for every
        /// button.
        /// </summary>
        public static void RemoveAllGameControlHandlers(GameButton gameBtnId)
        {
            IGameControlsManager manager = GameControlsProvider.Instance.Manager;
            if (manager != null)
            {
                manager.RemoveAllListeners(gameBtnId);
            }
        }

        public static void RemoveAllGameControlHandlers()
        {
            IGameControlsManager manager = GameControlsProvider.Instance.Manager;
            if (manager != null)
            {
                manager.RemoveAllListeners();
            }
        }

        #endregion

        #region Manipulating IGameControlsManager mouse wheel event handlers: Add<>(), Remove<>()

        /// <summary>
        /// Wheel listeners receive an int from the manager; they are added or removed only while a
        /// manager exists.
        /// </summary>
        public static void AddMouseWheelHandler(Action<int> listener)
        {
            var manager = GameControlsProvider.Instance.Manager;
            if (manager != null)
            {
                manager.AddMouseWheelListener(listener);
            }
        }

        public static void RemoveMouseWheelHandler(Action<int> listener)
        {
            var manager = GameControlsProvider.Instance.Manager;
            if (manager != null)
            {
                manager.RemoveMouseWheelListener(listener);
            }
        }

        #endregion Manipulating IGameControlsManager mouse wheel event handlers: Add<>(), Remove<>()

        /// <summary>
        /// Получает Drawable, который, вероятно, в данный момент отображается в качестве текущего состояния.
        /// Это вернет последний Visible кнопочный Drawable.
        /// </summary>
        /// <param name="btn">Кнопка.</param>
        public static IDrawable GetCurrentStateDrawable(SceneObject btn)
        {
            // The whole list is scanned with no early exit, so later components overwrite earlier
            // ones; null when none is visible.
            IDrawable currDraw = null;
            foreach (IDrawable dw in btn.Components.Drawable)
            {
                if (dw.Visible)
                {
                    currDraw = dw;
                }
            }
            return currDraw;
        }

        /// <summary>
        /// Compares by reference; a null sequence gives false.
        /// </summary>
        public static bool Contains(IEnumerable<SceneObject> arr, IGameComponent obj)
        {
            if (arr == null)
            {
                return false;
            }
            foreach (var component in arr)
            {
                if (component == obj)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Snapshot of a model's position, size, scale and angle, filled by BackupState and written
        /// back by RestoreState; the origin is not part of it.
        /// </summary>
        public struct GeometricState
        {
            public Vector2D pos;
            public Size size;
            public Vector2D scale;
            public float angle;
        }

        /// <summary>
        /// Gives target the source's position, size, scale and angle through a snapshot; other
        /// model fields of target are left as they were.
        /// </summary>
        public static void DuplicateState(SceneObject source, SceneObject target)
        {
            RestoreState(target, BackupState(source));
        }

        public static GeometricState BackupState(this SceneObject sceneObj)
        {
            var model = sceneObj.Model;
            return new GeometricState
                       {
                           pos = new Vector2D(model.Position),
                           scale = new Vector2D(model.Scale),
                           size = new Size(model.Size.Width, model.Size.Height),
                           angle = model.Angle
                       };
        }

        /// <summary>
        /// Assigns the snapshot's fields to the model in the order position, size, scale, angle.
        /// </summary>
        public static void RestoreState(this SceneObject sceneObj, GeometricState state)
        {
            var model = sceneObj.Model;
            model.Position = state.pos;
            model.Size = state.size;
            model.Scale = state.scale;
            model.Angle = state.angle;
        }

        /// <summary>
        /// Formats as {a, b, c} through the List overload; a null array gives the text null.
        /// </summary>
        public static string ToString<T>(T[] arr)
        {
            if (arr == null)
            {
                return "null";
            }
            return ToString(new List<T>(arr));
        }

        /// <summary>
        /// Multi-line dump: a header with both dimensions, then each row indented three spaces with
        /// items separated by a comma and three spaces. Example: a 2×2 array of 1, 2, 3, 4 gives
        /// 'arr[2, 2]:', then '   1,   2' and '   3,   4' on their own lines.
        /// </summary>
        public static string ToString<T>(T[,] arr)
        {
            if (arr == null)
            {
                return "null";
            }
            var str = new System.Text.StringBuilder();
            int n = arr.GetLength(0);
            int m = arr.GetLength(1);
            str.Append("arr[" + n + ", " + m + "]:\n");
            for (int i = 0; i < n; i++)
            {
                str.Append("   ");
                for (int j = 0; j < m - 1; j++)
                {
                    str.Append(arr[i, j] + (",   "));
                }
                var ending = "";
                // With zero columns there is no last element to read, so the row gets only its
                // indent and no newline.
                if (m > 0)
                {
                    ending = arr[i, m - 1] + ("\n");
                }
                str.Append(ending);
            }
            return str.ToString();
        }

        /// <summary>
        /// Items are joined with ', ' and no trailing separator; an empty list gives '{}'. Example:
        /// [1, 2, 3] gives '{1, 2, 3}'.
        /// </summary>
        public static string ToString<T>(List<T> arr)
        {
            if (arr == null)
            {
                return "null";
            }
            var str = new System.Text.StringBuilder();
            str.Append("{");
            for (int i = 0; i < arr.Count - 1; i++)
            {
                str.Append(arr[i] + (", "));
            }
            str.Append(arr.Count > 0 ? arr[arr.Count - 1] + ("}") : "}");
            return str.ToString();
        }

        /// <summary>
        /// Unlike the List overload, every item is followed by ', ', so [1, 2] gives '{1, 2, }' and
        /// an empty sequence gives '{}'.
        /// </summary>
        public static string ToString<T>(IEnumerable<T> arr)
        {
            if (arr == null)
            {
                return "null";
            }
            var str = new System.Text.StringBuilder();
            str.Append("{");
            foreach (var item in arr)
            {
                str.Append(item + (", "));
            }
            str.Append("}");
            return str.ToString();
        }

        /// <summary>
        /// Strings of up to six hex digits are read as 0xRRGGBB through the int overload; longer
        /// ones are parsed as a whole uint and passed to Color's uint constructor. A null string
        /// throws at the Length check.
        /// </summary>
        public static Evtero.Color color(string colorHex)
        {
            if (colorHex.Length <= 6)
            {
                return color(Convert.ToInt32(colorHex, 16));
            }
            return new Evtero.Color(uint.Parse(colorHex, System.Globalization.NumberStyles.HexNumber));
        }

        /// <summary>
        /// Splits the value into bytes by division. Example: 0x123456 (1193046) gives r =
        /// 1193046/65536 = 18 (0x12), g = 4660 − 18·256 = 52 (0x34), b = 1193046 − 1179648 − 13312
        /// = 86 (0x56).
        /// </summary>
        public static Evtero.Color color(int color)
        {
            byte r = (byte)(color / 65536);
            byte g = (byte)((color / 256) - (r * 256));
            byte b = (byte)(color - (r * 65536) - (g * 256));
            return new Evtero.Color(r,g,b);
        }

        /// <summary>
        /// Finds obj by id, then collects every action whose key equals animation from each object
        /// FindByType returns for it; the list is empty when obj is not found.
        /// </summary>
        public static IEnumerable<AbstractIntervalAction> BuildItemActions(SceneObject scene, string obj, string animation)
        {
            var scObj = scene.FindById<SceneObject>(obj);
            var actions = new List<AbstractIntervalAction>();
            if (scObj != null)
            {
                foreach (var item in scObj.FindByType<SceneObject>())
                {
                    foreach (var action in item.Actions)
                    {
                        if (action.Key.Equals(animation))
                        {
                            actions.Add(action.Value);
                        }
                    }
                }
            }
            return actions;
        }

        /// <summary>
        /// Same search as BuildItemActions, but it starts from the given parent and has no null
        /// check.
        /// </summary>
        public static List<AbstractIntervalAction> GetObjectActions(SceneObject parent, string animationName)
        {
            var all = parent.FindByType<SceneObject>();
            var found = new List<AbstractIntervalAction>();
            foreach (var so in all)
            {
                foreach (var animation in so.Actions)
                {
                    if (animation.Key.Equals(animationName))
                    {
                        found.Add(animation.Value);
                    }
                }
            }
            return found;
        }

        #region TextScales

        /// <summary>
        /// Uniform text scales that shrink as the shown number grows; GetScale picks one.
        /// </summary>
        private 
        static Vector2D[] m_textScales = new[]
                                         {
                                             new Vector2D(1, 1),
                                             new Vector2D(0.9f, 0.9f),
                                             new Vector2D(0.8f, 0.8f),
                                             new Vector2D(0.65f, 0.65f)
                                         };
        
        /// <summary>
        /// Each threshold is an exclusive upper bound: 999 gives 1.0, 1000 to 9999 give 0.9, 10000
        /// to 999999 give 0.8, and 1000000 or more gives 0.65. Negative numbers get 1.0.
        /// </summary>
        public static Vector2D GetScale(double number)
        {
            if (number < 1000)
            {
                return m_textScales[0];
            }
            if (number < 10000)
            {
                return m_textScales[1];
            }
            if (number < 1000000)
            {
                return m_textScales[2];
            }
            return m_textScales[3];
        }

        /// <summary>
        /// The text is set before fitting because FixTextScale measures textScObj.Text.
        /// </summary>
        public static void SetTextScaled(string text, TextSceneObject textScObj)
        {
            textScObj.Text = text;
            FixTextScale(textScObj);
        }

        /// <summary>
        /// Shrinks the text uniformly to 95% of the model width when its measured bounds are wider,
        /// otherwise resets the scale to one. Example: width 200 and bounds 400 give 200 × 0.95 /
        /// 400 = 0.475 on both axes.
        /// </summary>
        public static void FixTextScale(this TextSceneObject textScObj)
        {
            // Objects sized by both width and height are left untouched, including their Clip
            // setting and scale.
            if (textScObj.TextLineRenderer.DimensionSource == DimensionSource.WidthHeight)
            {
                return;
            }

            string text = textScObj.Text;
            // Clip is cleared for every object that gets past the check above, even when the text
            // is empty.
            textScObj.TextLineRenderer.Clip = false;
            if (string.IsNullOrEmpty(text))
            {
                textScObj.Model.Scale = Vector2D.One;
                return;
            }

            // A width of zero or less gives no limit to fit against, so the scale is reset to one.
            if (textScObj.Model.Size.Width > 0)
            {
                textScObj.Initialize();
                var bound = textScObj.TextLineRenderer.TextBounds;
                if (bound.Width > textScObj.Model.Size.Width)
                {
                    var scale = textScObj.Model.Size.Width * (0.95f) / bound.Width;
                    textScObj.Model.Scale = new Vector2D(scale, scale);
                }
                else
                {
                    textScObj.Model.Scale = Vector2D.One;
                }
            }
            else
            {
                textScObj.Model.Scale = Vector2D.One;
            }
        }

        #endregion

        /// <summary>
        /// Runs action once, duration ms from now, on context. When owner is an IDisposableExt
        /// that is disposed by then, the action is skipped.
        /// </summary>
        public static System.Timers.Timer BuildDelayedAction(Action action, double duration, System.Threading.SynchronizationContext context, object owner = null)
        {
            // AutoReset false makes the timer fire once; the synchronizing object built from
            // context is what Elapsed is raised through.
            var timer = new System.Timers.Timer(duration);
            timer.SynchronizingObject = new Evtero.NotPCLCompliant.SynchronizingObject(context);
            timer.AutoReset = false;
            timer.Elapsed += (s, a) =>
            {
                // The timer disposes itself when it fires; before that the returned timer can be
                // stopped or disposed by the caller to cancel the action.
                timer.Dispose();
                // The owner is checked at fire time, so an owner disposed after scheduling cancels
                // the action; a null owner or one that is not IDisposableExt never cancels it.
                var disposable = owner as IDisposableExt;
                if (disposable != null && disposable.IsDisposed)
                {
                    return;
                }
                action();
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Centres the scene horizontally in CoordinateSystem and keeps its Y. A zero-width model
        /// falls back to the width of its first component, which must exist and be a SceneObject.
        /// Example: system width 1024, Left 0 and width 400 give X = 312.
        /// </summary>
        public static SceneObject CenterScene(this SceneObject scene, Evtero.Game game = null)
        {
            var oldPos = scene.Model.Position;
            var width = scene.Model.Size.Width > 0 ? scene.Model.Size.Width : ((SceneObject)scene.Components.All[0]).Model.Size.Width;

            scene.Model.Position = new Vector2D((CoordinateSystem.Width - width) * 0.5f + CoordinateSystem.Left, scene.Model.Position.Y);
            // A positive origin X is shifted by the same amount as the position. Example: old X
            // 100, new X 312 and origin 50 give origin 262.
            if (scene.Model.Origin.X > 0)
            {
                scene.Model.Origin = new Vector2D(scene.Model.Origin.X + scene.Model.Position.X - oldPos.X, scene.Model.Origin.Y);
            }
            return scene;
        }

        /// <summary>
        /// Centres on both axes; X adds CoordinateSystem.Left while Y is centred against Height
        /// alone, and the model width has no fallback here.
        /// </summary>
        public static SceneObject CenterSceneFullPosition(this SceneObject scene, Evtero.Game game = null)
        {
            var oldPos = scene.Model.Position;
            scene.Model.Position = new Vector2D((CoordinateSystem.Width - scene.Model.Size.Width) * 0.5f + CoordinateSystem.Left, (CoordinateSystem.Height - scene.Model.Size.Height) * 0.5f);
            // The origin is shifted only when its X exceeds 1, not 0 as in CenterScene.
            if (scene.Model.Origin.X > 1)
            {
                scene.Model.Origin = new Vector2D(scene.Model.Origin.X + scene.Model.Position.X - oldPos.X, scene.Model.Origin.Y);
            }
            return scene;
        }

        /// <summary>
        /// True for either listed coordinate size, or when the display's width-to-height ratio is
        /// under 1.63. Example: 1024×768 gives 1.333, so true; 1136×640 gives 1.775, so false
        /// unless the coordinate size matches.
        /// </summary>
        public static bool NeedToCutBorders(Slots.Common.SlotsGame game)
        {
            var source = game.GraphicsDevice.GraphicsAdapter.CurrentDisplayMode.Size;
            return (CoordinateSystem.Width == 480 && CoordinateSystem.Height == 320) ||
                   (CoordinateSystem.Width == 960 && CoordinateSystem.Height == 640) || 
                   ((float)source.Width / source.Height < 1.63);
        }

        /// <summary>
        /// Makes X relative to CoordinateSystem.Left; the shift is not tracked, so calling this
        /// twice on one object subtracts Left twice.
        /// </summary>
        public static void FixSlotCoordinateSystemPosition(this SceneObject so)
        {
            if (NeedFixPosition)
            {
                so.Model.Position = new Vector2D(so.Model.Position.X - CoordinateSystem.Left, so.Model.Position.Y);
            }
        }
    }
}
