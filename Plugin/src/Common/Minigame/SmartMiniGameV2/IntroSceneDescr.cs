/*
 * Describes the bonus intro scene: the constructor sets default path, file, button, container and
 * animation names, and ParseConfig overrides them from an IntroScene element's attributes and its
 * named item children.
 */
using System;
using Evtero;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public class IntroSceneDescr
    {
        public string ScenePath { get; private set; }
        
        public string SceneFile { get; private set; }

        public string PlayButton { get; private set; }

        public string IntroStateContainer { get; private set; }

        public string IntroAnimation { get; private set; }

        public bool IsBgMusicAvaible { get; set; }

        public bool DimIntroScene { get; set; }

        /// <summary>
        /// IsBgMusicAvaible starts false, while DimIntroScene starts true.
        /// </summary>
        public IntroSceneDescr()
        {
            ScenePath = "bonus/intro/";
            SceneFile = "scene.object";
            PlayButton = "playBtn";
            IntroStateContainer = "popup";
            IntroAnimation = "anim";
            DimIntroScene = true;
        }

        public void ParseConfig(XmlNode effect)
        {
            // These two are assigned from the attributes on every call, so their constructor
            // defaults never survive ParseConfig.
            IntroStateContainer = effect.Attribute("stateContainer");
            IntroAnimation = effect.Attribute("introAnimation");
            
            foreach (XmlNode item in effect.Elements())
            {
                // Children with unknown names are skipped.
                switch (item.Attribute("name"))
                {
                    case "ScenePath":
                        ScenePath = item.Attribute("value");
                        break;
                    case "SceneFile":
                        SceneFile = item.Attribute("value");
                        break;
                    case "PlayButton":
                        PlayButton = item.Attribute("value");
                        break;
                    case "IsBgMusicAvaible":
                        bool r;
                        // A value that fails TryParse leaves the current setting unchanged, unlike
                        // the string items, which take whatever the attribute gives.
                        if (bool.TryParse(item.Attribute("value"), out r))
                        {
                            IsBgMusicAvaible = r;
                        }
                        break;
                    case "DimIntroScene":
                        bool d;
                        if (bool.TryParse(item.Attribute("value"), out d))
                        {
                            DimIntroScene = d;
                        }
                        break;
                }
            }
        }
    }
}
