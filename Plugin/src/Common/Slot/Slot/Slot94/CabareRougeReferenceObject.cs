/*
 * Scene object that shows dancers at a fixed list of points, and each dancer carries an index into
 * that list. AddDancer places a dancer and shows the object. UpdatePositions moves every dancer
 * one point toward index 0 and hides the object once nothing is drawn. The two flags report the
 * outcome.
 */
using System.Linq;
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot.Slot94
{
    internal class CabareRougeReferenceObject : ReferenceSceneObject
    {
        #region Private fields

        private readonly SceneObject[] _availablePoints;
        private readonly List<int> _reelPlayIndexes = new List<int>();
        #endregion

        #region Constructors

        public CabareRougeReferenceObject(Game game, SceneObject drawObject, SceneObject[] availablePoints)
            : base(game, drawObject)
        {
            _availablePoints = availablePoints;
        }
        #endregion

        #region Public members

        public List<int> ReelIndexes { get { return _reelPlayIndexes; } }
        public void AddDancer(int index = -1)
        {
            Utils.SetVisibility(this, true);
            // A negative index picks the last available point; any other index must be below the
            // length of that array.
            var i = index < 0 ? 
                (_availablePoints.Length - 1) : index;

            _reelPlayIndexes.Add(i);
            Positions.Add(_availablePoints[i]);
        }

        public void UpdatePositions()
        {	
            var previousPlayIndexes = new List<int>(_reelPlayIndexes);
            Positions.Clear();
            _reelPlayIndexes.Clear();

            // Counts the dancers that survive the shift, that is, those with an index of at least
            // 1.
            var playIndexDecreaseValue = previousPlayIndexes.Count(index => index - 1 >= 0);
            foreach (var index in previousPlayIndexes)
            {
                var i = index - 1;
                if (i < 0)
                {
                    continue;
                }

                // A lone dancer at index 1 moves to point 0 and stays drawn there, but it is no
                // longer tracked in ReelIndexes, which makes IsNeedTransform true; with two
                // survivors such as [1, 2], both become [0, 1] and stay tracked.
                if (playIndexDecreaseValue == 1 && i == 0)
                {
                    Positions.Add(_availablePoints[i]);
                    continue;
                }

                _reelPlayIndexes.Add(i);
                Positions.Add(_availablePoints[i]);                    
            }            

            if (Positions.Count == 0)
            {
                Utils.SetVisibility(this, false);
            }
        }

        public bool IsNeedTransform
        {
            get
            {
                // True only when positions are still drawn but no dancer is tracked, as in the
                // lone-dancer-at-point-0 case.
                return _reelPlayIndexes.Count == 0 && Positions.Count > 0;
            }
        }

        public bool IsHaveDancers { get { return _reelPlayIndexes.Count > 0; } }
        #endregion
    }
}
