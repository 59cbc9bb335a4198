/*
 * Turns the growing-icon feature of a spin result into reel and line positions, then adjusts their
 * drawable indexes. GetAllIcons builds the full list; GetNewIcons and GetOldIcons each call it
 * again and split that list on the respin wild id, so each call returns fresh objects.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot100
{
    internal class JackAndBeanFeatureResponsParser
    {
        private readonly JackAndBeanSlotParams _parameters;
        private readonly IReelsConfig _config;

        public JackAndBeanFeatureResponsParser(JackAndBeanSlotParams parameters, IReelsConfig config)
        {
            _parameters = parameters;
            _config = config;
        }

        public List<IconIndex> GetAllIcons(SpinResult result)
        {
            return result.features
                .First(x => x.triggerType == "GROWING_ICON_FEATURE")
                .values.Cast<GrowingIconInfo>()
                .Select(x => new IconIndex(x.iconPosition % _config.ReelCount, x.iconPosition / _config.ReelCount,
                    x.iconId, true)).ToList();
        }

        public List<IconIndex> GetNewIcons(SpinResult result)
        {
            var all = GetAllIcons(result);
            var newIcons = all.Where(x => x.DrawableIndex == _parameters.RespinWildId).ToList();

            // The count includes the icon itself. Two feature icons on reel 1 give each new icon
            // there RespinWildId + 2.
            foreach (var icon in newIcons)
                icon.DrawableIndex += all.Count(x => x.Reel == icon.Reel);

            return newIcons;
        }

        public List<IconIndex> GetOldIcons(SpinResult result)
        {
            var old = GetAllIcons(result).Where(x => x.DrawableIndex != _parameters.RespinWildId).ToList();

            foreach (var group in old.GroupBy(x => x.Reel))
            {
                var max = group.Max(x => x.Line);
                foreach (var icon in group)
                    icon.DrawableIndex += max - icon.Line;
            }

            return old;
        }
    }
}
