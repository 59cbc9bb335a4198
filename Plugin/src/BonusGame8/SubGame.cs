/*
 * Runs a pick-a-photo bonus round. Create builds the scene and may load animation overrides from a
 * map.xml inside a zip package. It also wires each of the fifteen photo buttons to raise
 * ItemSelected with its zero-based index, then either shows the risk label or keeps the response
 * for a later restore. Start must follow Create: it sets the sound manager that the public
 * ShowResult uses and replays any saved picks. Every reveal goes through the private ShowResult.
 * The running total, the fail count and the current activator are shared by the single-pick,
 * restore and final reveal paths.
 */
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Input;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Scene.Widgets;
using Evtero.Storage;
using Plugin.Common;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin.Model;
using System;
using System.Collections.Generic;
using System.IO;

namespace Plugin.BonusGame8
{
    public class SubGame
    {
        /// <summary>
        /// Raised directly with Invoke, so a handler must be attached before any photo button is
        /// released.
        /// </summary>
        public event Action<int> ItemSelected;

        /// <summary>
        /// Create can raise this, so handlers must be attached before Create runs. It is also
        /// raised from Start and after each reveal finishes.
        /// </summary>
        public event Action<bool> ControlsEnabled;

        /// <summary>
        /// Raised when the final sequence built by ShowAllResults completes.
        /// </summary>
        public event Action AnimationFinished;

        /// <summary>
        /// Number of icons in the bonus area
        /// </summary>
        private const int FotosCount = 15;

        /// <summary>
        /// Prefix for this round's scene, tween and sprite content; GetContentPath also returns it.
        /// </summary>
        private const string Path = "bonus/round0/";
 
        private ISoundManager m_soundManager;

        private SceneObject m_scene;

        // from initial response, used for recovering gamestate
        private BonusLevelResponse m_restoreResponse;

        /// <summary>
        /// Incremented before each fail is drawn, so the first fail puts its heart in
        /// "heart1.placeholder", the second in "heart2.placeholder", and so on.
        /// </summary>
        private int m_failsCount; // count of fails images on screen

        private ActionActivator m_activator;

        public SceneObject Scene { get { return m_scene; } }

        private TextSceneObject totalWinAmountText;

        private int totalWinAmount;

        private Animation animAppear;

        private Animation animAppearBlackAndWhite;

        private Animation m_foggingAnimation;

        private Animation m_textAnimation;

        /// <summary>
        /// Holds only the most recent activator, because each reveal replaces it. Destroy therefore
        /// stops just the latest animation.
        /// </summary>
        private ActionActivator activator;

        /// <summary>
        /// Set once the final reveal starts; from then on, winning photos also get the fogging
        /// animation.
        /// </summary>
        private bool m_isShowResults;

        /// <summary>
        /// Sprite ids that GetPhotoSprite picks from at random; each becomes "_i_{id}.spr" under
        /// Path.
        /// </summary>
        readonly int[] winPhotoIndexes = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        readonly int[] failPhotoIndexes = new int[] { 12, 13, 14, 15, 16 };
        readonly Random randomIcon = new Random();

        /// <summary>
        /// Filled from the "scatter" element of map.xml; only the "appearAnimation" key is read
        /// here.
        /// </summary>
        protected Dictionary<string, string> m_scatterMap = new Dictionary<string, string>();

        private readonly ActionBuilder m_actionBuilder = new ActionBuilder();

        public void Create(SlotsGame game, IContentManager contentManager, BonusLevelResponse response, StartParams startParams)
        {
            SceneResource sourceResource = contentManager.Load<SceneResource>(Path + "scene.object", null);

            var sceneBuilder = new SceneBuilder();
            m_scene = sceneBuilder.BuildScene(game, contentManager, sourceResource);

            activator = new ActionActivator(game);

            var package = new PackageInfo("game8.zip", "");
            // Opens slot/map.xml from the game8.zip package. A null stream leaves the scatter map
            // empty, so the default tweens are used.
            var packageStream = new ZipFileStorage(ZipFile.CreateZipFile(CompositeContentManager.GetStorage(game.Platform, package.PackageName), package.PackageName, false), String.Empty).OpenStream("slot/map.xml");
            if (packageStream != null)
            {
                LoadMap(packageStream);
            }

            {
                string value;
                // If "appearAnimation" is mapped, that one tween path replaces the fogging, text
                // and appear files alike, and element [0] of each loaded array is used. Without
                // the key, each animation loads its own file.
                m_scatterMap.TryGetValue("appearAnimation", out value);
                m_foggingAnimation = contentManager.Load<Animation[]>(value ?? (Path + "fogging.tween"), null)[0];
                m_textAnimation = contentManager.Load<Animation[]>(value ?? (Path + "text.tween"), null)[0];
                animAppear = contentManager.Load<Animation[]>(value ?? (Path + "appear.tween"), null)[0];
            }

            // The black-and-white appear tween, used for fails, always comes from its own file.
            animAppearBlackAndWhite = contentManager.Load<Animation[]>(Path + "appearBW.tween", null)[0];

            for (var i = 0; i < FotosCount; i++)
            {
                var button = this.GetPhotoButton(i);
                // Copies i so that each handler captures its own index; a for-loop variable is
                // shared, so without the copy every button would report 15.
                int index = i;
                button.Up += (b, t1, t2) =>
                    {
                        // The button is disabled before the pick is reported, so a second release
                        // cannot repeat it; RollbackSelectionChanges can re-enable it.
                        b.Enable = false;
                        ItemSelected.Invoke(index);
                    };
            }

            totalWinAmountText = m_scene.FindById<TextSceneObject>("totalwin.text");
            totalWinAmountText.Visible = true;
            totalWinAmountText.TextLineRenderer.Text = "0";

            // Hides every fail sprite and all three risk labels, so that at most the chosen label
            // shows afterwards.
            HideControls();

            // On a restore, showing the risk label and enabling controls wait until Start calls
            // RestoreResults.
            if (!startParams.IsRestored)
            {
                ShowRiskLabel(response.userSelection);
                ControlsEnabled.Invoke(true);
            }
            else
            {
                m_restoreResponse = response;
            }
        }

        private void LoadMap(Stream packageStream)
        {
            using (Xml xml = Xml.Load(packageStream))
            {
                XmlNode xmlRoot = xml.Root;
                m_scatterMap = FillMap(xmlRoot, "scatter");
            }
        }

        /// <summary>
        /// Builds a map from the name and value attributes of each child of the named element,
        /// skipping children that lack either. A missing element gives an empty map, and a repeated
        /// name throws from Dictionary.Add.
        /// </summary>
        private static Dictionary<string, string> FillMap(XmlNode root, string name)
        {
            var map = new Dictionary<string, string>();
            XmlNode scatter = root.Element(name);
            if (scatter != null)
            {
                foreach (XmlNode child in scatter.Elements())
                {
                    string symbolIndex = child.Attribute("name");
                    string scatterIndex = child.Attribute("value");
                    if (symbolIndex != null && scatterIndex != null)
                    {
                        map.Add(symbolIndex, scatterIndex);
                    }
                }
            }

            return map;
        }

        public void Start(ISoundManager soundManager)
        {
            m_soundManager = soundManager;
            m_soundManager.Play("bg_music_game", true, false);

            ControlsEnabled.Invoke(true);

            if (m_restoreResponse != null)
            {
                RestoreResults();
            }
        }

        public String GetContentPath()
        {
            return Path;
        }

        /// <summary>
        /// Replays earlier picks: values[i] is the amount and icons[i + 1] the photo index. For
        /// example, values {0, 50} with icons {a, 3, 7} reveals photo 3 as a fail with heart1 and
        /// photo 7 as a win of 50, leaving the total at 50.
        /// </summary>
        private void RestoreResults()
        {
            var additionalValues = m_restoreResponse.additionalValues;
            if (additionalValues.ContainsKey("NUMBER_OF_ROOM"))
            {
                ShowRiskLabel((int)additionalValues["NUMBER_OF_ROOM"]);
            }

            var values = m_restoreResponse.values;
            // With no saved values, the controls stay enabled as Start left them.
            if (values == null || values.Count == 0)
            {
                return;
            }

            var icons = m_restoreResponse.icons;
            var actions = new List<AbstractIntervalAction>();
            for (int i = 0; i < values.Count; ++i)
            {
                var success = values[i] > 0;
                if (!success)
                {
                    m_failsCount++;
                }

                totalWinAmount += values[i];

                var action = ShowResult(icons[i + 1], success, values[i], false);
                actions.Add(action);
            }

            var sequence = new SequenceAction(actions);
            activator = new ActionActivator(m_scene.Game, sequence);
            activator.Start();

            // Controls are enabled again only after the whole replay sequence ends.
            sequence.Done += () => ControlsEnabled.Invoke(true);
            totalWinAmountText.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(totalWinAmount);

            // Cleared so that a later Start does not replay the same picks.
            m_restoreResponse = null;
        }

        /// <summary>
        /// Hides and disables the photo button, puts a random win or fail sprite into its
        /// placeholder, and combines the appear, optional fogging and text animations into one
        /// parallel action. The sprite and the text stay invisible until their animations begin.
        /// Returns null for an already hidden button, which lets ShowAllResults skip photos already
        /// revealed. A silent reveal uses the unselected objects and adds no heart.
        /// </summary>
        private ParallelAction ShowResult(int selectionId, bool success, int value, bool silent)
        {
            var button = this.GetPhotoButton(selectionId);
            if (!button.Visible)
            {
                return null;
            }

            button.Visible = button.Enable = false;

            var placeholder = this.GetPhotoPlaceholder(selectionId);

            // photo id
            var photoSprite = this.GetPhotoSprite(success ? winPhotoIndexes : failPhotoIndexes);
            Utils.SetVisibility(photoSprite, false);

            placeholder.AddChild(photoSprite);

            // appear action
            var animateAppearAction = Utils.BuildAction(photoSprite, success ? animAppear : animAppearBlackAndWhite, m_actionBuilder, m_scene.Game);

            AbstractIntervalAction foggingAction = null;
            // Fogging applies only to wins during the final reveal.
            if (success && m_isShowResults)
            {
                foggingAction = Utils.BuildAction(photoSprite, m_foggingAnimation, m_actionBuilder, m_scene.Game);
            }

            SceneObject textToShow;// text with win amount
            if (success)
            {
                // text with win amount
                var textObject = (silent) ?
                    this.GetWinUnselectedTextObject(selectionId) :
                    this.GetWinSelectedTextObject(selectionId);

                Utils.SetVisibility(textObject, false);
                textObject.Text = StringFormater.StringSeparatedByCommaFromNumber(value);

                textToShow = textObject;
                // Rotates the amount text to the placeholder's angle so it lines up with the
                // photo.
                textToShow.Model.Angle = placeholder.Model.Angle;

                // Callers add the value to totalWinAmount before calling, so the total shown
                // already includes this pick.
                totalWinAmountText.Text = StringFormater.StringSeparatedByCommaFromNumber(totalWinAmount);
            }
            else
            {
                var failObject = (silent) ?
                    this.GetFailUnselectedObject(selectionId) :
                    this.GetFailSelectedObject(selectionId);

                textToShow = failObject;
                if (!silent)
                {
                    // add fail heart icon
                    AddFailHeartIcon(m_failsCount);
                }
            }

            // text action
            var textAction = Utils.BuildAction(textToShow, m_textAnimation, m_actionBuilder, m_scene.Game);

            textAction.Beginning += () => Utils.SetVisibility(textToShow, true);
            animateAppearAction.Beginning += () => Utils.SetVisibility(photoSprite, true);

            return (foggingAction == null) ?
                new ParallelAction(textAction, animateAppearAction) :
                new ParallelAction(textAction, animateAppearAction, foggingAction);
        }

        /// <summary>
        /// Reveals a single server result. Unless the round is finished, the amount comes from
        /// icons[0]. Once finished, it is icons[selectionId]: for selection 4 with icons[4] = 0,
        /// the fail sound plays, the fail count goes up and a heart is added. Here any nonzero
        /// value counts as a win.
        /// </summary>
        public void ShowResult(BonusLevelResponse response, bool finished)
        {
            var selectionId = response.userSelection;

            var icons = response.icons;

            var value = icons[0];
            if (finished)
            {
                value = icons[selectionId];
            }

            totalWinAmount += value;
            var success = value != 0;
            if (!success)
            {
                m_soundManager.Play("fail_result", false, false);
                m_failsCount++;
            }
            else
            {
                m_soundManager.Play("win_result", false, false);
            }

            var action = ShowResult(selectionId, success, value, false);

            activator = new ActionActivator(m_scene.Game, action);
            activator.Start();

            // Once this reveal ends, controls are re-enabled and, for a finished round, every
            // remaining photo is revealed.
            action.Done += () =>
                {
                    ControlsEnabled.Invoke(true);

                    if (finished)
                    {
                        ShowAllResults(icons);
                    }
                };
        }

        /// <summary>
        /// Treats each position i in icons as photo i with amount icons[i]. Photos already shown
        /// return null and are left out, and the rest are revealed silently, one after another.
        /// </summary>
        private void ShowAllResults(List<int> icons)
        {
            m_isShowResults = true;

            var actions = new List<AbstractIntervalAction>();
            for (int i = 0; i < icons.Count; i++)
            {
                var action = ShowResult(i, icons[i] > 0, icons[i], true);
                if (action != null)
                {
                    actions.Add(action);
                }
            }

            var sequence = new SequenceAction(actions.ToArray());
            activator = new ActionActivator(m_scene.Game, sequence);
            activator.Start();

            // This adds the handlers attached to AnimationFinished at this moment; any attached
            // later are not called for this sequence.
            sequence.Done += AnimationFinished;
        }

        /// <summary>
        /// Builds a new scene from "bonus/lose/scene.object", using this scene's game and content
        /// manager. The returned scene is separate from m_scene.
        /// </summary>
        public SceneObject GetWinningPopup()
        {
            var game = Scene.Game;
            var content = Scene.ContentManager;

            var sceneResource = content.Load<SceneResource>("bonus/lose/scene.object", null);
            return new SceneBuilder().BuildScene(game, content, sceneResource);
        }

        /// <summary>
        /// Stops the latest animation before releasing sound and scene. The nulled fields make a
        /// repeated call skip the sound and scene steps.
        /// </summary>
        public void Destroy()
        {
            if (activator != null)
            {
                activator.Stop();
            }

            if (m_soundManager != null)
            {
                m_soundManager.Stop("bg_music_game");
                m_soundManager.Dispose();
                m_soundManager = null;
            }

            if (m_scene != null)
            {
                m_scene.Dispose();
                m_scene = null;
            }
        }

        private void AddFailHeartIcon(int failsCount)
        {
            var heartSprite = new SpriteSceneObject(m_scene.Game, m_scene.ContentManager,
                Path + "_i_heart.spr");

            // failsCount selects the slot, so the hearts fill their placeholders in order.
            var placeholder = m_scene.FindById<SceneObject>(string.Format("heart{0}.placeholder", failsCount));
            placeholder.AddChild(heartSprite);
        }


        /// <summary>
        /// Converts the zero-based index to one-based ids: index 0 finds "foto1.button". Returns
        /// null before the scene is built.
        /// </summary>
        private Button GetPhotoButton(int index)
        {
            if (m_scene == null)
            {
                return null;
            }

            return m_scene.FindById<Button>(string.Format("foto{0}.button", index + 1));
        }

        private void HideControls()
        {
            foreach (var pattern in hiddenObjectsPatterns)
            {
                for (var i = 0; i < FotosCount; i++)
                {
                    m_scene.FindById<SceneObject>(string.Format(pattern, i + 1))
                           .Visible = false;
                }
            }

            // Hides "1.textsprite" through "3.textsprite". ShowRiskLabel(id) shows "{id +
            // 1}.textsprite", so ids 0 to 2 match these labels.
            for (int i = 1; i < 4; i++)
            {
                m_scene.FindById<SceneObject>(string.Format("{0}.textsprite", i))
                    .Visible = false;
            }
        }

        static readonly string[] hiddenObjectsPatterns = new[] { "foto{0}failselected.textsprite", "foto{0}fail.textsprite" };

        private SpriteSceneObject GetPhotoSprite(int[] source)
        {
            if (source == null || source.Length == 0)
            {
                return null;
            }

            // The upper bound is exclusive, so any element of source can be chosen.
            var index = randomIcon.Next(0, source.Length);

            return new SpriteSceneObject(m_scene.Game, m_scene.ContentManager,
                GetIconSpriteName(source[index]));
        }

        private string GetIconSpriteName(int id)
        {
            return Path + string.Format("_i_{0}.spr", id);
        }

        private SceneObject GetFailSelectedObject(int index)
        {
            return m_scene.FindById<SceneObject>(string.Format("foto{0}failselected.textsprite", index + 1));
        }

        private SceneObject GetFailUnselectedObject(int index)
        {
            return m_scene.FindById<SceneObject>(string.Format("foto{0}fail.textsprite", index + 1));
        }

        private TextSceneObject GetWinSelectedTextObject(int index)
        {
            return m_scene.FindById<TextSceneObject>(string.Format("foto{0}selected.text", index + 1));
        }

        private TextSceneObject GetWinUnselectedTextObject(int index)
        {
            return m_scene.FindById<TextSceneObject>(string.Format("foto{0}.text", index + 1));
        }

        private SceneObject GetPhotoPlaceholder(int index)
        {
            return m_scene.FindById<SceneObject>(string.Format("foto{0}.placeholder", index + 1));
        }

        /// <summary>
        /// An id with no matching label is ignored.
        /// </summary>
        private void ShowRiskLabel(int id)
        {
            var riskLabel = m_scene.FindById<SceneObject>(string.Format("{0}.textsprite", id + 1));
            if (riskLabel != null)
            {
                riskLabel.Visible = true;
            }
        }

        /// <summary>
        /// When the server chose a different photo than the one tapped, the tapped photo is
        /// re-enabled and the server's is disabled. For example, a local 2 with a server 5
        /// re-enables button 2 and disables button 5.
        /// </summary>
        public void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            if (userSelection != localSelection)
            {
                var localButton = GetPhotoButton(localSelection);
                var serverButton = GetPhotoButton(userSelection);

                localButton.Enable = true;
                serverButton.Enable = false;
            }
        }
    }
}
