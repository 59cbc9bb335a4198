/*
 * Holds the names of the finish scene's text fields, buttons, states and scene location, set to
 * defaults in the constructor and then overwritten from one FinishScene XML node. ConfigReader
 * creates one instance before reading its config and calls ParseConfig for each FinishScene node
 * it meets, so a later node replaces values set by an earlier one. The container and state names
 * come from the node's own attributes. The other names come from child entries matched by their
 * "name" attribute.
 */
using System;
using Evtero;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{

    /// <summary>
    /// Names of finish-scene elements and states. The constructor sets defaults that config items
    /// can override.
    /// </summary>
    public class FinishSceneDescr
    {
        public string FormulaWinText { get; private set; }

        public string FormulaLoseText { get; private set; }

        public string WinText { get; private set; }

        public string LoseText { get; private set; }

        public string CheckBox { get; private set; }

        public string BackButtonWin { get; private set; }

        public string BackButtonLose { get; private set; }

        public string FinishStateContainer { get; private set; }

        public string WinState { get; private set; }

        public string LoseState { get; private set; }

        public string ScenePath { get; private set; }

        public string SceneFile { get; private set; }

        /// <summary>
        /// False unless the config sets it.
        /// </summary>
        public bool IsBgMusicAvaible { get; private set; }

        public FinishSceneDescr()
        {
            // The win and lose texts share one default element, as do the two back buttons, so a
            // config that sets only one of a pair leaves the other on the shared default.
            FormulaWinText = "formula.text";
            FormulaLoseText = "formula.text";
            WinText = "totalwin.text";
            LoseText = "totalwin.text";
            CheckBox = "share.checkbox";
            BackButtonWin = "back.button";
            BackButtonLose = "back.button";
            FinishStateContainer = "elements";
            WinState = "win";
            LoseState = "lose";
            // The scene path and the file name are kept apart, so a config can replace either one
            // alone.
            ScenePath = "bonus/win/";
            SceneFile = "scene.object";

        }

        /// <summary>
        /// The three attributes overwrite their defaults even when absent, so a missing one becomes
        /// null.
        /// </summary>
        public void ParseConfig(XmlNode effect)
        {
            FinishStateContainer = effect.Attribute("stateContainer");
            WinState = effect.Attribute("winState");
            LoseState = effect.Attribute("loseState");
            
            // A child with no "name" attribute, or with a name not listed below, is skipped. A
            // repeated name keeps the last value read.
            foreach (XmlNode item in effect.Elements())
            {


                switch (item.Attribute("name"))
                {
                    case "formulaWin":
                        // A listed item with no "value" attribute sets its field to null instead
                        // of keeping the default.
                        FormulaWinText = item.Attribute("value");
                        break;
                    case "formulaLose":
                        FormulaLoseText = item.Attribute("value");
                        break;
                    case "winText":
                        WinText = item.Attribute("value");
                        break;
                    case "loseText":
                        LoseText = item.Attribute("value");
                        break;
                    case "checkBox":
                        CheckBox = item.Attribute("value");
                        break;
                    case "backButtonWin":
                        BackButtonWin = item.Attribute("value");
                        break;
                    case "backButtonLose":
                        BackButtonLose = item.Attribute("value");
                        break;
                    case "ScenePath":
                        ScenePath = item.Attribute("value");
                        break;
                    case "SceneFile":
                        SceneFile = item.Attribute("value");
                        break;
                    case "IsBgMusicAvaible":
                        // Convert.ToBoolean returns false for a missing attribute and throws on a
                        // string other than true or false.
                        IsBgMusicAvaible = Convert.ToBoolean(item.Attribute("value"));
                        break;
                }
            }
        }
    }
}
