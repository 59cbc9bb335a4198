namespace BrivaRix.Common.Screens.DOS
{
    using System.Collections.Generic;

    using BrivaRix.Common.Stages;

    using Evtero;
    using Evtero.Events;
    using Evtero.Scene;

    using Slots.Common.Utils;

    /// <summary>
    /// Stage round panel, contains the state machine and single active round value
    /// Changes the round display when the round updated
    /// </summary>
    public class RoundPanel
    {
        private const string ROUND_PREF = "rounds_";

        private IDosDataProvider _dosDataProvider;
        private int _currentRound; // current round value

        private SceneObject _panelObject; // object that contains states
        
        private List<TextSceneObject> _roundAmountList; // text-static objects for rounds win display

        public RoundPanel(SceneObject roundPanel, IDosDataProvider dataProvider)
        {
            _panelObject = roundPanel;
            _dosDataProvider = dataProvider;
        }

        /// <summary>
        /// Current active round value (count of current user score). Changes display automatically)
        /// </summary>
        public int CurrentRound
        {
            get
            {
                return _currentRound;
            }

            set
            {
                // Setting the value always posts a rounds_ event, even if the value is unchanged.
                _currentRound = value;

                if (_panelObject != null)
                {
                    // Posts the remaining count, e.g. 5 rounds with current round 2 posts
                    // "rounds_3".
                    _panelObject.StateMachine.PostEvent(new ParamEvent<FastString>(ROUND_PREF + ConvertCurrentToLeft()));
                }
            }
        }

        /// <summary>
        /// Count of rounds
        /// </summary>
        public int RoundsCount
        {
            get
            {
                // Zero until InitializeRoundValues supplies a list.
                return RoundWins == null ? 0 : RoundWins.Count;
            }
        }

        /// <summary>
        /// List of win values from rounds
        /// </summary>
        public List<double> RoundWins { get; private set; }

        /// <summary>
        /// Updates the component on each Stage WinPanel update
        /// </summary>
        public void Update()
        {
            CurrentRound = _dosDataProvider.CurrentRound;
        }

        /// <summary>
        /// Initialize list of values each round can give
        /// </summary>
        /// <param name="winList"></param>
        public void InitializeRoundValues(List<double> winList)
        {
            // The list is kept by reference, so later changes to it change RoundsCount.
            RoundWins = winList;

            InitRoundsList();
        }

        /// <summary>
        /// Converts the current user state to display state
        /// On the DOS display, we show REMAINING rounds count (not used ones)
        /// </summary>
        /// <returns></returns>
        private int ConvertCurrentToLeft()
        {
            // Can go negative if the provider reports more rounds than the win list holds.
            return RoundsCount - CurrentRound;
        }

        /// <summary>
        /// Initializes rounds numeric display
        /// </summary>
        private void InitRoundsList()
        {
            _roundAmountList = new List<TextSceneObject>(RoundsCount);

            // default round display objects naming in resources - are from Txt1 to TxtN
            for (int i = 0, j = 1; i < RoundsCount; i++, j++)
            {
                // Resource text objects are 1-based (Txt1 for index 0), so the resource must
                // contain at least RoundsCount of them.
                _roundAmountList.Add(_panelObject.FindById<TextSceneObject>(FastString.Make("Txt" + j)));
                _roundAmountList[i].Text = this.Format(RoundWins[i]);
            }
        }

        /// <summary>
        /// Format the win value to be shown in 4 characters
        /// </summary>
        /// <param name="win">Value to format</param>
        /// <returns>Formatted win value</returns>
        private string Format(double win)
        {
            // Fractions are dropped before formatting.
            long result = (long)win;

            // Exact boundaries such as 0, 9999 or 99999 match no range and fall through to the
            // final branch, as do negative values.
            if (result > 0 && result < 9999)
            {
                return string.Format("{0}", result.ToCommaSeparatedString());
            }
            
            if (result > 9999 && result < 99999)
            {
                return string.Format("{0}", result.ToShortenedString(4, 1, "{#.##}"));
            }
            
            if (result > 99999 && result < 999999)
            {
                return string.Format("{0}", result.ToShortenedString(4, 1, "#,0"));
            }
            
            // The precision alternates 1, 1, 2 across each thousand-fold group, matching how many
            // integer digits the 4-character width leaves.
            if (result > 999999 && result < 9999999)
            {
                return string.Format("{0}", result.ToShortenedString(4, 2, "{#.##}"));
            }
            
            if (result > 9999999 && result < 99999999)
            {
                return string.Format("{0}", result.ToShortenedString(4, 1, "{#.##}"));
            }
            
            if (result > 99999999 && result < 999999999)
            {
                return string.Format("{0}", result.ToShortenedString(4, 1, "#,0"));
            }

            if (result > 999999999 && result < 9999999999)
            {
                return string.Format("{0}", result.ToShortenedString(4, 2, "{#.##}"));
            }

            if (result > 9999999999 && result < 99999999999)
            {
                return string.Format("{0}", result.ToShortenedString(4, 1, "{#.##}"));
            }
            else
            {
                return string.Format("{0}", result.ToShortenedString(4, 1, "#,0"));
            }
        }
    }

}
