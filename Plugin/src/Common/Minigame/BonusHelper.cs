/*
 * Static helpers that total a bonus win from the user's choices and build "multiplier x bet =
 * total" strings, with numbers formatted by StringFormater.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Common.Minigame
{
    public static class BonusHelper
    {
        public static int GetTotalWinByUserChoices(IReadOnlyList<int> choices, IReadOnlyList<int> values)
        {
            // When both lists are the same length, values holds one win per choice in the same
            // order; otherwise values is the whole board and each choice indexes into it.
            bool isValuesContainsOnlyWins = (choices.Count == values.Count);
            int totalWin = 0;
            for (int i = 0; i < choices.Count; i++)
            {
                // For example, choices [2,0] with values [5,-3,7] take values[2] and values[0],
                // giving 7 + 5 = 12.
                int selectedValue = isValuesContainsOnlyWins ? values[i] : values[choices[i]];
                // Negative values add their size, so -3 counts as 3.
                totalWin += Math.Abs(selectedValue);
            }
            return totalWin;
        }

        public static string GetFinishFormula(double totalWin, double bet)
        {
            // The multiplier comes from totalWin / bet, e.g. 500 and 50 give "10 x 50 = 500".
            return string.Format("{0} x {1} = {2}",
            StringFormater.StringSeparatedByCommaFromNumber(totalWin / bet),
            StringFormater.StringSeparatedByCommaFromNumber(bet),
            StringFormater.StringSeparatedByCommaFromNumber(totalWin));
        }

        public static string GetFinishFormula(double totalWin, double bet, int multiplier)
        {
            // The base multiplier comes from totalWin / (bet * multiplier), e.g. 600, 50 and 3
            // give "4 x 50 x 3 = 600".
            return string.Format("{0} x {1} x {2} = {3}",
                StringFormater.StringSeparatedByCommaFromNumber(totalWin / (bet * multiplier)),
                StringFormater.StringSeparatedByCommaFromNumber(bet),
                StringFormater.StringSeparatedByCommaFromNumber(multiplier),
                StringFormater.StringSeparatedByCommaFromNumber(totalWin));
        }
    }
}
