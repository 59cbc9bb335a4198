/*
 * Holds the default graphics setup for a slot game: a 3-row by 5-column grid, one bonus, scatter
 * and wild icon descriptor each, the spin behaviour descriptions and a resource name convention.
 * The virtual factory methods build the line model, icon enumerator and reel layout from these
 * values. CreateReelConfig measures icon size from two marker objects found in the scene.
 * Subclasses can override the factories or reassign the public properties after construction.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Plugin.Common.Slot.Common.LineModel;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.SlotBehavior;
using ReelsEngine.Lines;

namespace Plugin.Common.Slot
{
    public class DefaultGraphicsSlotParams : IGraphicsSlotParams
    {
        protected ILineModelProvider _lineModelProvider;

        public DefaultGraphicsSlotParams()
        {
            SlotType = SlotType.Regular;

            SlotRows = 3;
            SlotColumns = 5;

            WildEnumerator = new BaseWildEnumerator(1);

            BonusIcons = new List<IconDescr>
            {
                new IconDescr(0, 1)
            };

            ScatterIcons = new List<IconDescr>
            {
                new IconDescr(1, 1)
            };

            WildIcons = new List<IconDescr>
            {
                new IconDescr(2, 1)
            };

            LongIcons = new List<IconDescr>();
            SuperSymbols = new List<Symbol>();

           // CreateLineModel and CreateReelConfig both read this convention, so replacing it
           // changes which scene objects they look up.
           ResourceConvention = new DefaultResourceNameConvention();

           BehaviorDescriptionProvider = new SlotBehaviorDescriptionProvider
            {
                RegularSpinBehaviorDescription = SlotBehaviorDescription.RegularSpinExpandingWild,
                FreeSpinBehaviorDescription = SlotBehaviorDescription.FreeSpinExpandingWild,
                ReSpinBehaviorDescription = SlotBehaviorDescription.ReSpinNormalWild,
                AutoSpinBehaviorDescription = SlotBehaviorDescription.AutoSpinExpandingWild,
                ScatterBehaviorDescription = SlotBehaviorDescription.Scatter,
                BonusBehaviorDescription = SlotBehaviorDescription.Bonus
            };

           // Protected so subclasses can swap the provider; CreateLineModel only delegates to it.
           _lineModelProvider = new DefaultLineModelProvider();
        }

        public int SlotRows { get; set; }

        public int SlotColumns { get; set; }

        public List<IconDescr> WildIcons { get; set; }

        public List<IconDescr> LongIcons { get; set; }

        public List<Symbol> SuperSymbols { get; set; }

        public List<IconDescr> BonusIcons { get; set; }

        public List<IconDescr> ScatterIcons { get; set; }

        public SlotType SlotType { get; set; }

        /// <summary>
        /// Only this class can set it, and the constructor leaves it at the enum's default value.
        /// </summary>
        public FooterType FooterType { get; private set; }

        public ScatterType ScatterType { get; set; }

        public SlotBehaviorDescriptionProvider BehaviorDescriptionProvider { get; set; }

        public IWildEnumerator WildEnumerator { get; set; }

        public virtual ILineModel CreateLineModel(SceneObject scene, IContentManager contentManager)
        {
            return _lineModelProvider.Create(scene, contentManager, ResourceConvention);
        }

        public virtual IIconEnumerator CreateIconEnumerator()
        {
            // Columns are passed before rows.
            return new DefaultIconEnumerator(SlotColumns, SlotRows);
        }

        public virtual IReelsConfig CreateReelConfig(SceneObject so)
        {
            // The start and end holders are searched under the icons holder, not under the whole
            // scene object.
            SceneObject iconsHolder = so.BFSearch<SceneObject>(ResourceConvention.IconsHolderName);
            SceneObjectModel start = iconsHolder.BFSearch<SceneObject>(ResourceConvention.SlotStartHolderName).Model;
            SceneObjectModel end = iconsHolder.BFSearch<SceneObject>(ResourceConvention.SlotEndHolderName).Model;
          
            // Start and end mark the first and last icon, so the span is divided by the gaps
            // between icons, not by the icon count. With start X 0, end X 400 and 5 columns, the
            // icon width is 400 / 4 = 100. This needs at least two rows and two columns.
            Vector2D iconSize = new Vector2D((end.Position.X - start.Position.X)/(SlotColumns - 1), (end.Position.Y - start.Position.Y)/(SlotRows - 1));
            // The reel area is anchored at the icons holder's position. Its size is the icon size
            // times the icon count, for example 100 * 5 = 500 wide.
            return new DefaultReelsConfig(new Vector2D(iconsHolder.Model.Position), new Vector2D(iconSize.X * SlotColumns, iconSize.Y*SlotRows), iconSize, SlotColumns, SlotRows);
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to check the server's start-game
        /// response against the config.
        /// </summary>
        public virtual void ValidateStartGameResponse(StartGameResponse gameResp, IGameConfig gameConfig)
        {
        }

        public IResourceNameConvention ResourceConvention { get; set; }
    }
}
