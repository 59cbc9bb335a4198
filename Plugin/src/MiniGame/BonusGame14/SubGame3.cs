/*
 * Runs a pick-a-button bonus round with twelve buttons covering four packs of three items. Create
 * loads the scene, wires each button to raise ItemSelected, and gives every pack a shuffled item
 * order. Start plays the looping idle video and, for a restored round, replays earlier picks.
 * ShowResult maps the won value to a pack through m_amounts, takes that pack's next item with
 * PickItem and builds the reveal in ShowItemResult. When the response has an icon for every
 * button, it also uncovers the unopened ones and queues a closing sequence. Animation sets are
 * queued so only one runs at a time, and Destroy stops them all before disposing sound, scene and
 * video.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Scene.Widgets;
using Evtero.Video;
using Slots.Common;
using Slots.Common.Plugin.Model;
using ActionBuilder = Evtero.Scene.ActionBuilder;
using Animation = Evtero.Scene.Resource.Animation;
using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using SoundManager = ValvoRix.Infrastructure.Sound.SoundManager;
using ValvoRix.Infrastructure.State;
using Color = Evtero.Color;
using Mask = Evtero.Graphics.Mask;
using Plugin.Common;

namespace Plugin.MiniGame.BonusGame14
{
    public class SubGame3 : ISubGame14
    {
        private const string Path = "bonus/subgame3/round/";
        private const string VideosPath = "bonus/subgame3/round/videos/";
        /// <summary>
        /// Base draw-order step for a button slot. While its reveal plays, a slot sits at
        /// DrawerZ*(index+1)*2 and goes back to DrawerZ*(index+1) afterwards; for index 2 that is
        /// 600 during and 300 after.
        /// </summary>
        private const int DrawerZ = 100;
        /// <summary>
        /// Draw order of the video placeholder. The highest drawer order, 100*12*2 = 2400, stays
        /// below it, so the video covers every slot.
        /// </summary>
        private const int PantherZ = 10000;
        /// <summary>
        /// Twelve buttons equal four packs times three items. The same counts build the 1-based
        /// scene ids such as "button12" and "panther43".
        /// </summary>
        private const int BUTTONS_COUNT = 12;
        private const int PANTHERS_COUNT = 4;
        private const int ITEMS_COUNT = 3;

        /// <summary>
        /// Activator sets waiting for the current set to finish; the constructor argument only sets
        /// the initial capacity.
        /// </summary>
        private Queue<ActionActivator[]> m_activatorsSetQueue = new Queue<ActionActivator[]>(PANTHERS_COUNT);
        
        private SceneObject m_scene;
        private VideoSceneObject m_pantherVideo;
        /// <summary>
        /// Set that is now playing. Null means idle, so the next non-forced AddActivatorsSet starts
        /// its set at once instead of queueing it.
        /// </summary>
        private ActionActivator[] m_currActivatorsSet;
        /// <summary>
        /// Activators that run outside the queue: forced reveal sets and the looping light glows.
        /// The closing animation and Destroy stop them and set the list to null.
        /// </summary>
        private List<ActionActivator> m_activators;

        /// <summary>
        /// Win value of each pack, taken from the first four response values. GetPack looks a value
        /// up here, so each value identifies its pack.
        /// </summary>
        private readonly int[] m_amounts = new int[PANTHERS_COUNT];
        /// <summary>
        /// Per pack, the shuffled order in which its three item indices are handed out.
        /// </summary>
        private readonly int[,] m_items = new int[PANTHERS_COUNT, ITEMS_COUNT];
        /// <summary>
        /// How many items of each pack have been handed out; PickItem uses it as the read position
        /// in m_items.
        /// </summary>
        private readonly int[] m_foundItemsCount = new int[PANTHERS_COUNT];
        /// <summary>
        /// Buttons already revealed, so ShowResult dims and uncovers only the remaining ones.
        /// </summary>
        private readonly bool[] m_opened = new bool[BUTTONS_COUNT];

        private Animation m_fly;
        private Animation m_fadein;
        private Animation m_highlight;
        private Animation m_icon;
        private Animation m_textFlying;

        /// <summary>
        /// Win value of the last ShowResult; GetWinningPopup maps it back to a pack.
        /// </summary>
        private int m_winResult;
        /// <summary>
        /// Kept from Create until Start replays the restored picks, then cleared.
        /// </summary>
        private BonusLevelResponse m_restoreResponse;
        private SoundManager m_soundManager;

        public SceneObject Scene { get { return m_scene; } }
        /// <summary>
        /// Raised with the zero-based button index when a button is released.
        /// </summary>
        public event Action<int> ItemSelected;
        public event Action AnimationFinished;
        /// <summary>
        /// Raised with false while the start overlay is up and with true once its button is
        /// pressed.
        /// </summary>
        public event Action<bool> ControlsEnabled;

        public void Create(
            SlotsGame game,
            IContentManager cm,
            BonusLevelResponse response,
            StartParams startParams,
            SceneObject rootScene)
        {
            List<int> values;
            // A fresh round reads the pack values from response.values; a restored one reads them
            // from the "RESTORE_ICONS" list and keeps the response for Start.
            if (!startParams.IsRestored)
            {
                values = response.values;
            }
            else
            {
                values = response.GetAdditionalValueList<int>("RESTORE_ICONS");
                m_restoreResponse = response;
            }
            
            //choose items for shuffled packs
            var r = new Random();
            for (int i = 0; i < PANTHERS_COUNT; i++)
            {
                // The value list must hold at least four entries, one per pack.
                m_amounts[i] = values[i];
                for (int j = 0; j < ITEMS_COUNT; j++)
                {
                    m_items[i, j] = j;
                }
                // Three random swaps shuffle the row; n may equal j, which leaves it unchanged.
                // Example: the row starts as [0,1,2], and swapping n=2 with j=0 gives [2,1,0].
                for (int m = 0; m < ITEMS_COUNT; m++)
                {
                    int n = r.Next(ITEMS_COUNT);
                    int j = r.Next(ITEMS_COUNT);
                    int temp = m_items[i, n];
                    m_items[i, n] = m_items[i, j];
                    m_items[i, j] = temp;
                }
            }

            //create game
            var scRes = cm.Load<SceneResource>(Path + "scene.object");
            var sb = new SceneBuilder();
            m_scene = sb.BuildScene(game, cm, scRes);

            // Sound manager for the minigame state; the same instance is used by every reveal and
            // by the winning popup.
            m_soundManager =
                BaseSoundManager.Manager(
                    game, StateType.MiniGame,
                    new PackageInfo("game14_common.zip", "bonus/round3"));

            //remove default button
            var gorilla = m_scene.FindById<SceneObject>("button.button");
            if (gorilla!=null)
            {
                gorilla.SceneParent.RemoveChild(gorilla, ComponentRemoveMode.Remove);
                gorilla.Dispose();
            }

            //build buttons
            m_activators = new List<ActionActivator>();

            var mask = cm.Load<SceneResource>(Path + "masks/scene.object");
            for (int i = 0; i < BUTTONS_COUNT; i++)
            {
                // Each slot gets its own copy of the mask scene, built from the one loaded
                // resource.
                var placeholder = m_scene.FindById<SceneObject>("button" + (i + 1) + ".placeholder");
                var maskButton = sb.BuildScene(game, cm, mask);
                placeholder.AddChild(maskButton);
                var button = maskButton.FindById<StackedButton>("button.button");
                // Renaming to the 1-based "buttonN.button" lets ShowItemResult and ShowResult find
                // the button for a slot.
                button.Id = "button" + (i + 1) + ".button";
                // In a for loop all iterations share one i, so each handler captures its own copy
                // of the index instead.
                int index = i;
                button.Up += (b, t1, t2) =>
                {
                    // Touch is turned off before the event is raised, so the same button cannot be
                    // picked twice.
                    button.IsTouchable = false;
                    ItemSelected(index);
                };
            }

            //load animations
            m_fly = cm.Load<Animation[]>(Path + "fly.tween")[0];
            m_fadein = cm.Load<Animation[]>(Path + "fadein.tween")[0];
            m_highlight = cm.Load<Animation[]>(Path + "highlight.tween")[0];
            m_icon = cm.Load<Animation[]>(Path + "icon.tween")[0];
            m_textFlying = cm.Load<Animation[]>(Path + "text_fly.tween")[0];

            //hide all pantherBlocks
            for (int i = 0; i < PANTHERS_COUNT; i++)
            {
                m_scene.FindById<SceneObject>("pantherdressed" + (i + 1) + ".sprite").Visible = false;
                Utils.SetVisibility(m_scene.FindById<SceneObject>("light" + (i + 1) + ".sprite"), false);
                for (int j = 0; j < ITEMS_COUNT; j++)
                {
                    m_scene.FindById<SceneObject>("panther" + (i + 1) + (j + 1) + ".sprite").Visible = false;
                }
            }

            //show overlay
            if (!startParams.IsRestored)
            {

                var startScene = sb.BuildScene(game, cm,
                                               cm.Load<SceneResource>("bonus/subgame3/start/" + "scene.object"));
                startScene.FindById<AbstractButton>("start.button").Up += (b, t1, t2) =>
                {
                    startScene.SceneParent.RemoveChild(startScene, ComponentRemoveMode.Remove);
                    ControlsEnabled(true);

                    m_soundManager.Play("start_button");
                };
                m_scene.AddChild(startScene);
                ControlsEnabled(false);
            }

            //build videos
            m_pantherVideo = new VideoSceneObject(game, cm);
            var pantherVideoPlaceholder = m_scene.FindById<SceneObject>("pinkpanther.placeholder");
            // The video placeholder is raised above every slot before the video is attached to it.
            pantherVideoPlaceholder.DrawOrder = PantherZ;
            pantherVideoPlaceholder.AddChild(m_pantherVideo);
        }

        public void Start()
        {
            // The idle clip loops until ShowResult's closing sequence swaps it for a pack clip.
            InitVideo(m_pantherVideo, Path + "videos/" + "DressUp_0.bik", true);
            m_pantherVideo.VideoPlayer.Start();
            m_soundManager.Play("bg_music", true);

            //restore
            if (m_restoreResponse!=null)
            {
                var response = m_restoreResponse;

                // Each earlier pick pairs a win value from values[i] with a button index from
                // icons[i]. The pick is marked opened, and its reveal is queued so replays play
                // one after another. PickItem advances the pack counters, so live picks continue
                // from where the restored ones stopped.
                if (response.icons!=null)
                {
                    for (int i = 0; i < response.values.Count; i++)
                    {
                        var win = response.values[i];
                        var icon = response.icons[i];
                        var pId = GetPack(win);
                        var iId = PickItem(pId);
                        m_opened[icon] = true;
                        ShowItemResult(icon, pId, iId, win, false);
                    }
                }
                // Cleared so the replay happens only once.
                m_restoreResponse = null;
            }
        }

        public string GetContentPath()
        {
            return Path;
        }

        /// <summary>
        /// Reloads the video object with a new file. The model size is read after Initialize, from
        /// the decoder's frame width and height.
        /// </summary>
        private void InitVideo(VideoSceneObject video, string anim, bool loop)
        {
            video.Deinitialize();
            video.VideoName = anim;
            video.Initialize();
            video.Model.Size = new Size((int)video.VideoPlayer.VideoDecoder.Description.FrameWidth, (int)video.VideoPlayer.VideoDecoder.Description.FrameHeight);
            video.VideoPlayer.Loop = loop;
        }

        /// <summary>
        /// Returns the index of the first pack whose value equals the given one, or -1 when no pack
        /// matches. If two packs share a value, the first one wins.
        /// </summary>
        private int GetPack(int value)
        {
            for (int i = 0; i < m_amounts.Length; i++)
            {
                if (m_amounts[i]==value)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Hands out the pack's next item in its shuffled order. Example: with the row [2,1,0] and
        /// a count of 0, it returns 2 and the count becomes 1.
        /// </summary>
        private int PickItem(int pack)
        {
            var item = m_items[pack, m_foundItemsCount[pack]];
            m_foundItemsCount[pack]++;
            return item;
        }

        /// <summary>
        /// A forced set starts at once and is tracked in m_activators, bypassing the queue. The
        /// list is created again here because the closing animation sets it to null. Otherwise the
        /// set starts when nothing is current and the queue is empty, and is enqueued when
        /// something is.
        /// </summary>
        private void AddActivatorsSet(ActionActivator[] activatorsSet, bool forceActivatorStart = false)
        {
            if (forceActivatorStart)
            {
                if (m_activators == null)
                {
                    m_activators = new List<ActionActivator>(PANTHERS_COUNT);
                }
                foreach (var a in activatorsSet)
                {
                    m_activators.Add(a);
                    a.Start();
                }
                return;
            }
            
            if (m_activatorsSetQueue.Count <= 0 && m_currActivatorsSet == null)
            {
                m_currActivatorsSet = activatorsSet;
                foreach (var a in activatorsSet)
                {
                    a.Start();
                }
            }
            else 
            {
                m_activatorsSetQueue.Enqueue(activatorsSet);
            }
        }

        /// <summary>
        /// Called when a running set finishes. It starts the next queued set, or leaves the state
        /// idle so the next add starts straight away.
        /// </summary>
        private void ToNextAction()
        {
            m_currActivatorsSet = null;
            if (m_activatorsSetQueue.Count > 0)
            {
                var currActivators = m_activatorsSetQueue.Dequeue();
                m_currActivatorsSet = currActivators;
                foreach (var a in currActivators)
                {
                    a.Start();
                }
            }
        }

        private AbstractIntervalAction BuildAction(
            SceneObject targetScObj, Animation targetAnimation)
        {
            return Utils.BuildAction(targetScObj, targetAnimation,
                                     new ActionBuilder(), Scene.Game);
        }

        /// <summary>
        /// Builds one reveal. The drawer video and the win text run alongside a sequence: the item
        /// flies out, flashes, then a copy flies to its bright slot while shrinking; next the piece
        /// is highlighted, and finally two puffs play as the dress fades in. The looping bright
        /// icon runs from the start until the copy's flight ends.
        /// </summary>
        private void ShowItemResult(
            int selectionId, int pId, int iId, int win, bool forceAnimationStart = false)
        {
            var scene = m_scene;
            var game = scene.Game;
            var cm = scene.ContentManager;

            // Shared between flyAnimation.Done, which writes it, and flyIcon.Beginning, which
            // reads it. The sequence order makes the write happen before the read.
            var positionOffset = new Vector2D();

            var box = scene.FindById<SceneObject>("button" + (selectionId + 1) + ".placeholder");
            // Lifts this slot above its neighbours while it animates.
            box.DrawOrder = DrawerZ * (selectionId + 1) * 2;
            var button = box.FindById<StackedButton>("button" + (selectionId + 1) + ".button");
            button.IsTouchable = false;

            //build winning text
            var coloredDrawer = new SpriteSceneObject(game, cm, Path + "_i_shelf" + (pId + 1) + ".spr");
            coloredDrawer.DrawOrder = box.DrawOrder + 1;
            var drawerPlchldr = box.FindById<SceneObject>("drawer.placeholder");
            var drawerVideo = new VideoSceneObject(game, cm);
            drawerVideo.VideoName = Path + "drawer.bik";
            drawerVideo.VideoPlayer.Loop = false;
            drawerVideo.Initialize();
            // The button is hidden and the drawer video attached only once playback has started.
            drawerVideo.VideoPlayer.Started += () =>
            {
                button.Visible = false;
                drawerPlchldr.AddChild(drawerVideo);

                //textItem
                m_soundManager.Stop("item");
                m_soundManager.Play("item");
            };

            var text = scene.FindById<TextSceneObject>("center"+(selectionId +1)+".text");
            text.DrawOrder = box.DrawOrder + 2;
            var textAnim = BuildAction(text, m_textFlying);
            textAnim.Beginning += () =>
            {
                // The win is shown with comma-separated thousands, and the coloured drawer appears
                // at the same moment.
                text.Text = win.StringSeparatedByCommaFromNumber();
                button.AddChild(coloredDrawer);
            };

            //show item
            var dtItem = new SpriteSceneObject(game, cm, Path + "_i_icon" + (pId + 1) + (iId + 1) + ".spr");
            dtItem.Effect = new Mask(scene.RenderSupport);
            var from = box.FindById<SceneObject>("icon" + (pId + 1) + (iId + 1) + ".placeholder");
            from.AddChild(dtItem);
                
            var highlightItemAction = new SpriteSceneObject(game, cm, Path + "_i_lighticon" + (pId + 1) + (iId + 1) + ".spr");
            var anim1 = BuildAction(highlightItemAction, m_highlight);
            // The flash sprite is placed at the item's position when the flash begins, then
            // removed and disposed when it ends.
            anim1.Beginning += () =>
            {
                highlightItemAction.Model.Position = dtItem.Model.Position;
                from.AddChild(highlightItemAction);
            };
            anim1.Done += () =>
            {
                from.RemoveChild(highlightItemAction, ComponentRemoveMode.Remove);
                highlightItemAction.Dispose();
            };

            var brightIconPlaceholer = scene.FindById<SceneObject>("bright" + (pId + 1) + (iId + 1) + ".placeholder");
            var brightIcon = new SpriteSceneObject(game, cm, Path + "_i_bright" + (pId + 1) + (iId+1) + ".spr");
            // Loops the bright-icon tween with no count; the fly's Done handler stops it.
            var repeatAction = new RepeatAction(BuildAction(brightIcon, m_icon));
            repeatAction.Beginning += () =>
                {
                    brightIconPlaceholer.AddChild(brightIcon);
                };
            var iconShowActivator = new ActionActivator(game, repeatAction);

            // Copy of the item used only for the flight. It is drawn over everything in the
            // container and stays hidden until the flight begins.
            var dressFly = new SpriteSceneObject(game, cm, Path + "_i_icon" + (pId + 1) + (iId + 1) + ".spr");
            var m_container = m_scene.FindById<SceneObject>("container");
            dressFly.Model.Position = from.Model.Position;
            dressFly.Visible = false;
            dressFly.DrawOrder = int.MaxValue;
            m_container.AddChild(dressFly);

            // The start value given here is replaced at flyIcon.Beginning by the item's last
            // position plus the box position. Over 500 units of time the copy moves to the bright
            // placeholder while its scale goes from 1 to 0.5.
            var moveA = new InterpolateAction<Vector2D>().WithParameters(
                    0.5f * 1000,
                    box.Model.Position,
                    brightIconPlaceholer.Model.Position,
                    Vector2D.LinearInterpolation);
            var scaleA = new InterpolateAction<float>().WithParameters(
                    0.5f * 1000,
                    1f, 0.5f,
                    MathHelper.LinearInterpolation);

            moveA.ValueChange += v => dressFly.Model.Position = v;
            // Both parts take the square root of the first argument, so 0.25 gives 0.5 and 1 stays
            // 1. Move and scale share this curve and stay in step.
            moveA.TimeFunction = (arg1, arg2, arg3) => (float)Math.Sqrt(arg1);
            scaleA.ValueChange += v => dressFly.Model.Scale = new Vector2D(v, v);
            scaleA.TimeFunction = (arg1, arg2, arg3) => (float)Math.Sqrt(arg1);

            AbstractIntervalAction flyIcon = new ParallelAction(moveA, scaleA);
            flyIcon.Done += () =>
            {
                iconShowActivator.Stop();
                m_container.RemoveChild(dressFly, ComponentRemoveMode.Remove);
                dressFly.Dispose();
            };
            flyIcon.Beginning += () =>
            {
                Utils.SetVisibility(dressFly, true);
                moveA.StartValue = positionOffset;
            };

            //lighting the item
            var highlightItem = scene.FindById<SceneObject>("panther" + (pId + 1) + (iId + 1) + ".sprite");
            var hlItemAnimation = BuildAction(highlightItem, m_highlight);
            // This is read when the result is built, after PickItem has already counted the
            // current piece. A count of ITEMS_COUNT here means the piece picked before the
            // increment was the last one, which completes the character and lights it.
            var isHighlightAll = (m_foundItemsCount[pId] == ITEMS_COUNT);
            hlItemAnimation.Beginning += () =>
            {
                highlightItem.Visible = true;
            };
            hlItemAnimation.Done += () =>
            {
                highlightItem.Visible = false;
                if (isHighlightAll)
                {
                    var light = m_scene.FindById<SceneObject>("light" + (pId + 1) + ".sprite");
                    Utils.SetVisibility(light, true);
                    var actionLightA = BuildAction(light, m_highlight);
                    var activator = new ActionActivator(game, new RepeatAction(actionLightA));
                    activator.Start();
                    m_activators.Add(activator);
                }
            };
            
            //put dress
            var dress = new SpriteSceneObject(game, cm, Path + "_i_panther" + (pId + 1) + (iId + 1) + ".spr");
            var dressPlaceholder = scene.FindById<SceneObject>("panther" + (pId + 1) + (iId + 1) + ".placeholder");
            var dressFadeinAnimation = BuildAction(dress, m_fadein);
            // The dress sprite is attached when its fade-in begins and then stays in place.
            dressFadeinAnimation.Beginning += () =>
            {
                dressPlaceholder.AddChild(dress);
            };
            
            //init puff
            var puffVideo1 = new VideoSceneObject(game, cm);
            puffVideo1.VideoName = Path + "puff.bik";
            puffVideo1.VideoPlayer.Loop = false;
            puffVideo1.TextureRenderer.DimensionSource = DimensionSource.Content;
            // The puff is drawn at twice the bright placeholder's size, with its origin at the
            // centre of that placeholder.
            var size = new Size(brightIconPlaceholer.Model.Size.Width * 2, brightIconPlaceholer.Model.Size.Height * 2);
            puffVideo1.Model.Origin = new Vector2D(
                    brightIconPlaceholer.Model.Size.Width/2f,
                    brightIconPlaceholer.Model.Size.Height/2f);
            puffVideo1.Initialize();
            puffVideo1.Model.Size = size;
            puffVideo1.VideoPlayer.Started += () =>
                {
                    brightIconPlaceholer.AddChild(puffVideo1);
                    
                };
            var puffVideoAnimation1 = new VideoAction(puffVideo1.VideoPlayer);
            puffVideoAnimation1.Done += () =>
            {
                puffVideo1.Visible = false;
                brightIconPlaceholer.RemoveChild(puffVideo1, ComponentRemoveMode.Remove);
                puffVideo1.Dispose();
                
            };

            // Second puff, on the dress placeholder. It is removed and disposed once its player
            // reports Stopped.
            var puffVideo2 = new VideoSceneObject(game, cm);
            puffVideo2.VideoName = Path + "puff.bik";
            puffVideo2.VideoPlayer.Loop = false;
            puffVideo2.Model.Origin = new Vector2D(
                    brightIconPlaceholer.Model.Size.Width / 2f,
                    brightIconPlaceholer.Model.Size.Height / 2f);
            puffVideo2.Initialize();
            puffVideo2.VideoPlayer.Started += () =>
                {
                    dressPlaceholder.AddChild(puffVideo2);
                };
            puffVideo2.VideoPlayer.Stopped += () =>
                {
                    puffVideo2.Visible = false;
                    dressPlaceholder.RemoveChild(puffVideo2, ComponentRemoveMode.Remove);
                    puffVideo2.Dispose();
                };
            var puffVideoAnimation2 = new VideoAction(puffVideo2.VideoPlayer);
            puffVideoAnimation2.Done += () =>
            {
                puffVideo2.Visible = false;
                brightIconPlaceholer.RemoveChild(puffVideo2, ComponentRemoveMode.Remove);
                puffVideo2.Dispose();
            };

            // build all action
            var flyAnimation = BuildAction(dtItem, m_fly);
            // Stores the item's final position for the icon flight, disposes the flying item,
            // shows the button again and removes the drawer video.
            flyAnimation.Done += () =>
            {
                positionOffset.X = dtItem.Model.Position.X + box.Model.Position.X;
                positionOffset.Y = dtItem.Model.Position.Y + box.Model.Position.Y;
                dtItem.SceneParent.RemoveChild(dtItem, ComponentRemoveMode.Remove);
                dtItem.Dispose();
                button.Visible = true;
                drawerPlchldr.RemoveChild(drawerVideo, ComponentRemoveMode.Remove);
                drawerVideo.Dispose();
            };
            // The order matters: flyIcon reads positionOffset, which flyAnimation's Done handler
            // fills in.
            var allAnimations = new SequenceAction(
                flyAnimation,
                anim1,
                flyIcon,
                hlItemAnimation,
                new ParallelAction(
                    puffVideoAnimation1,
                    puffVideoAnimation2, 
                    dressFadeinAnimation));
            allAnimations.Done += () =>
                {
                    // Puts the slot back at its resting order. Only a queued reveal advances the
                    // queue, because a forced set never becomes the current one.
                    box.DrawOrder = DrawerZ * (selectionId + 1);
                    if (!forceAnimationStart)
                    {
                        ToNextAction();
                    }
                };

            //start animations
            AddActivatorsSet(new []
                {
                    iconShowActivator,
                    new ActionActivator(game, new ParallelAction(
                        new VideoAction(drawerVideo.VideoPlayer),
                        textAnim, 
                        allAnimations))
                }, forceAnimationStart);
        }
        
        /// <summary>
        /// The chosen button comes from userSelection. When icons has one entry per button, the win
        /// is icons[selection]; otherwise it is amount cast to int, and only the chosen reveal is
        /// shown.
        /// </summary>
        public void ShowResult(BonusLevelResponse response, int localSelection)
        {
            var selection = response.userSelection;
            var icons = response.icons;
            var priceAmount = response.amount;
            var allButtons = new List<SceneObject>();
            m_opened[selection] = true;
            // For example, 12 icons gives a mixed result, and fewer than 12 shows only the chosen
            // reveal.
            var isMixedResult = icons.Count == BUTTONS_COUNT;

            var winIndex = isMixedResult ? icons[selection] : (int)priceAmount;
            m_winResult = winIndex;
            var pId = GetPack(winIndex);
            var iId = PickItem(pId);
            ShowItemResult(selection, pId, iId, winIndex, false);

            if (!isMixedResult)
            {
                return;
            }

            var scene = m_scene;
            var game = scene.Game;
            var cm = scene.ContentManager;
            var pantherVideo = m_pantherVideo;

            // Initial capacity only: 12 / 4 * 2 = 6.
            var objectsToShow = new List<SceneObject>(BUTTONS_COUNT / PANTHERS_COUNT * 2);

            //dim all buttons
            for (int i = 0; i < BUTTONS_COUNT; i++)
            {
                // Every unopened button is collected for dimming and gets a dark sprite of the
                // item it held. PickItem also counts these items, and the sprites stay hidden
                // until allOpenAction begins.
                if (!m_opened[i])
                {
                    allButtons.Add(scene.FindById<SceneObject>("button" + (i + 1) + ".button"));

                    winIndex = icons[i];
                    var darkPId = GetPack(winIndex);
                    iId = PickItem(darkPId);
                    var darkItem = new SpriteSceneObject(game, cm, Path + "_i_dark" + (darkPId + 1) + (iId + 1) + ".spr");
                    darkItem.Visible = false;
                    objectsToShow.Add(darkItem);
                    scene.FindById<SceneObject>("dark" + (i + 1) + ".placeholder").AddChild(darkItem);
                }
            }
            var panther = scene.FindById<SceneObject>("pantherdressed" + (pId+1) + ".sprite");
            // At 9999 the won figure sits just below the video placeholder at 10000.
            panther.DrawOrder = 9999;

            //build panther anim
            var bpa = cm.Load<Animation[]>(Path + "bonus_mannequin.tween")[0];
            var anim = BuildAction(panther, bpa);
            // Stops all looping activators as the closing sequence begins and sets the list to
            // null.
            anim.Beginning += () =>
                {
                    if (m_activators != null)
                    {
                        foreach (var a in m_activators)
                        {
                            a.Stop();
                        }
                        m_activators = null;
                    }
                };
            anim.Done += () =>
                {
                    panther.Visible = true;
                };

            //build dim anim
            var darkBtnAnimation = cm.Load<Animation[]>(Path + "mg3_brightness.tween")[0];
            // One brightness tween per unopened button, run together with uncovering the dark
            // sprites.
            var subscreenAnimations = allButtons.Select(btn => BuildAction(btn, darkBtnAnimation)).ToList();
            var allOpenAction = new EmptyAction();
            allOpenAction.Beginning += () =>
                {
                    foreach (var child in objectsToShow)
                    {
                        child.Visible = true;
                    }
                };

            var subscreenFade = new ParallelAction(
                new ParallelAction(subscreenAnimations),
                allOpenAction);

            //video anim
            var pantherVideoAnim = new VideoAction(pantherVideo.VideoPlayer);

            // The 1-based pack number picks the sound; the dress-up sound plays when the tornado
            // sound finishes.
            var idx = pId + 1;
            var tornadoSound = m_soundManager.LoadSound("tornado");
            var dressupSound = m_soundManager.LoadSound("DressUp_" + idx);
            tornadoSound.OnPlayingFinished += dressupSound.Play;
            // Swaps in the pack's non-looping clip and plays the tornado sound when it starts. If
            // Destroy has already cleared the scene, nothing happens.
            pantherVideoAnim.Beginning += () =>
                {
                    if (m_scene==null)
                    {
                        return;
                    }
                    InitVideo(pantherVideo, VideosPath + "DressUp_" + (pId + 1) + ".bik", false);
                    pantherVideo.VideoPlayer.Started += tornadoSound.Play;
                };
            pantherVideoAnim.Done += () =>
                {
                    if (AnimationFinished != null) 
                        AnimationFinished();
                };
            // Queued behind the chosen reveal, so it starts when that reveal's sequence calls
            // ToNextAction. It plays the figure tween three times, then the fade, then the video.
            AddActivatorsSet(new []
            {
                new ActionActivator(game, new SequenceAction(
                    new RepeatAction(anim, 3u),
                    subscreenFade,
                    pantherVideoAnim))
            });
        }

        /// <summary>
        /// Builds the win screen and hides every figure except the won pack's, using m_winResult
        /// from ShowResult. Example: a value at pack index 1 gives winPId 2, so figures 1, 3 and 4
        /// are hidden. It also swaps the background music for the win track.
        /// </summary>
        public SceneObject GetWinningPopup()
        {
            var game = Scene.Game;
            var cm = m_scene.ContentManager;
            var sb = new SceneBuilder();
            var bonusWin = sb.BuildScene(game, cm, cm.Load<SceneResource>("bonus/subgame3/win/" + "scene.object"));

            var winPId = GetPack(m_winResult)+1;
            for (int i = 1; i <= PANTHERS_COUNT; i++)
            {
                if (i != winPId)
                {
                    bonusWin.FindById<SceneObject>("panther" + i + ".sprite").Visible = false;
                }
            }

            m_soundManager.Stop("bg_music");
            m_soundManager.Play("general_win", true);
            
            return bonusWin;
        }

        public VideoSceneObject GetStartVideo()
        {
            return null;
        }

        public double GetWinningPopupDelay()
        {
            return 1000;
        }
        
        /// <summary>
        /// Stops queued sets, looping activators and the current set before disposing the sound
        /// manager, scene and video. With m_scene set to null, a pending video Beginning handler
        /// returns early.
        /// </summary>
        public void Destroy()
        {
            //clear activators
            foreach (var activatorSet in m_activatorsSetQueue)
            {
                foreach (var a in activatorSet)
                {
                    a.Stop();
                }
            }
            m_activatorsSetQueue.Clear();
            if (m_activators != null)
            {
                foreach(var a in m_activators)
                {
                    a.Stop();
                }
                m_activators = null;
            }
            if (m_currActivatorsSet != null)
            {
                foreach (var a in m_currActivatorsSet)
                {
                    a.Stop();
                }
                m_currActivatorsSet = null;
            }
            //dispose sm
            if (m_soundManager != null)
            {
                m_soundManager.Dispose();
                m_soundManager = null;
            }
            //clear game objects
            m_scene.Dispose();
            m_scene = null;
            if (m_pantherVideo != null)
            {
                m_pantherVideo.Dispose();
                m_pantherVideo = null;
            }
        }
        
    }

}
