using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.LongIcons
{
    internal class LongIconLineUtils
    {
        /// <summary>
        /// Returns the row to animate for a long icon found at rowIndex in viewReel, by scanning
        /// the run of equal values around it.
        /// </summary>
        public static int GetCorrectLongIconLine(int iconIndex, int rowIndex, int iconLength, List<int> viewReel)
        {
            var lineIndex = rowIndex;
            var iconViewBottomLine = iconIndex;
            var startIconLine = lineIndex;
            var lastIconLine = lineIndex;

            // находим последний ряд в лонге.
            for (var i = lastIconLine + 1; i < viewReel.Count; i++)
            {
                if (viewReel[i] != iconViewBottomLine) break;
                lastIconLine = i;
            }

            // находим первый ряд в лонге.
            for (var i = startIconLine - 1; i >= 0; i--)
            {
                if (viewReel[i] != iconViewBottomLine) break;
                startIconLine = i;
            }

            // получаем длину лонга по факту
            var currentLength = lastIconLine - startIconLine + 1;

            // если первый ряд в лонгу принадлежит лонг-иконке
            // то возвращаем его напрямую иначе если лонг разорван анимацией или свайпом
            // то вычитаем из его длины лонга необходимую длину.
            if(startIconLine>0)
                return startIconLine;
            return currentLength - iconLength;
        }

        /// <summary>
        /// For example icon 5 gives 501.
        /// </summary>
        public static int GetLongIconIndex(int iconIndex)
        {
            // используем спец индексацию для лонг иконок
            // begin = icon * 100 + 1
            return iconIndex * 100 + 1;
        }
    }
}
