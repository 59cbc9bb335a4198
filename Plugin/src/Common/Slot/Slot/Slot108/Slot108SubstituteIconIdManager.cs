/*
 * Works out replacement icon ids for slot 108 wilds. CorrectIconId steps an icon up a fixed chain
 * of wild ids. IconShouldBeTransformed tells whether a cell lies in the area a burning wild
 * covers. GetIconId reads a corrected id back from IconData records, using the response wrapper
 * stored by Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Entities;
using Plugin.Common.Slot.Components;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;

namespace Plugin.Common.Slot.Slot.Slot108
{
    internal class Slot108SubstituteIconIdManager : SlotComponent
    {
        private ResponseWrapper _responseWrapper;
        /// <summary>
        /// Each id here maps to the next one: 14 to 15, 16 to 17, 17 to 18, 19 to 20, and 20 to 21.
        /// </summary>
        private static readonly int[] ICON_ALLOWED_PLUS_ONE = new int[] {14, 16, 17, 19, 20};

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
        }

        /// <summary>
        /// Order matters. Scatter 11 lies in 1..12, so it must be tested first; it gives 16. Ids 1
        /// to 12 then give 0, 0 gives 14, and listed ids step up by one. All the rest, such as 13,
        /// 15, 18 or negative ids, give 0. freeSpinsWonInCurrentSpin is not read.
        /// </summary>
        public int CorrectIconId(int currentIconId, bool freeSpinsWonInCurrentSpin)
        {
            if (currentIconId == Slot108Constants.SCATTER_ID)
            {
                return Slot108Constants.X1_WILD_ID_ANIMATED_WILD;
            }

            if (currentIconId > Slot108Constants.X1_WILD_ID && currentIconId <= Slot108Constants.SMALL_BURNING_WILD_ID)
            {
                return Slot108Constants.X1_WILD_ID;
            }

            if (currentIconId == Slot108Constants.X1_WILD_ID)
            {
                return Slot108Constants.X2_WILD_ID;
            }

            if (ICON_ALLOWED_PLUS_ONE.Contains(currentIconId))
            {
                return currentIconId + 1;
            }

            return Slot108Constants.X1_WILD_ID;
        }

        public bool IconShouldBeTransformed(int line, int reel, int currentIconId, IconData explodingIcon)
        {
            var explodingLine = explodingIcon.Line;
            var explodingReel = explodingIcon.Reel;

            if (explodingIcon.Id == Slot108Constants.SMALL_BURNING_WILD_ID)
            {
                var isInBigRectangleTop = line == explodingLine || line == explodingLine + 1;
                var isInBigRectangleBottom = reel == explodingReel || reel == explodingReel + 1;
                return isInBigRectangleTop && isInBigRectangleBottom;
            }

            if (explodingIcon.Id == Slot108Constants.BIG_BURNING_WILD_ID)
            {
                var isInSmallRectangleTop = line >= explodingLine - 1 && line <= explodingLine + 1;
                var isInSmallRectangleBottom = reel >= explodingReel - 1 && reel <= explodingReel + 1;
                return isInSmallRectangleTop && isInSmallRectangleBottom;
            }

            return false;
        }

        /// <summary>
        /// With no wild info or no wild ids, the id is returned unchanged. Otherwise the first
        /// record at this reel and line supplies the corrected id.
        /// </summary>
        public int GetIconId(int id, int reel, int line, List<IconData> transformedIconData)
        {
            if(_responseWrapper.SpinResult.wildIconInfo == null ||
                _responseWrapper.SpinResult.wildIconInfo.wildIds.Count == 0)
            {
                return id;
            }

            var iconData = transformedIconData.FirstOrDefault(x => x.Line == line && x.Reel == reel);
            if (iconData != null)
            {
                return iconData.CorrectedId;
            }

            return id;
        }
    }

    internal class IconData
    {
        public int Id;
        public int CorrectedId;
        public int Reel;
        public int Line;
        public Entity Entity;

        /// <summary>
        /// A correctedId of -1, the default, makes CorrectedId equal id.
        /// </summary>
        public IconData(int id, int reel, int line, Entity entity, int correctedId = -1)
        {
            Id = id;
            CorrectedId = correctedId != -1 ? correctedId : id;
            Reel = reel;
            Line = line;
            Entity = entity;
        }
    }
}
