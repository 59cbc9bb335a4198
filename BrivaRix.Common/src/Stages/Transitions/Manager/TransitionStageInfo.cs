/*
 * Describes which stage types one end of a transition accepts. Stage<T> adds exact types, Anywhere
 * adds a null wildcard, and Ignore<T> adds exclusions, all chained on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivaRix.Common.Stages.Transitions.Manager
{
    public class TransitionStageInfo
    {
        private readonly List<Type> _stageTypes = new List<Type>();
        private readonly List<Type> _ignoredStageTypes = new List<Type>();

        public IEnumerable<Type> StageTypes
        {
            get { return _stageTypes; }
        }

        public IEnumerable<Type> IgnoredStageTypes
        {
            get { return _ignoredStageTypes; }
        }

        public TransitionStageInfo Anywhere()
        {
            _stageTypes.Add(null);
            return this;
        }

        public TransitionStageInfo Stage<T>() where T : StageBase
        {
            _stageTypes.Add(typeof(T));
            return this;
        }

        public TransitionStageInfo Ignore<T>() where T : StageBase
        {
            _ignoredStageTypes.Add(typeof(T));
            return this;
        }

        /// <summary>
        /// Exclusions win over the wildcard. With Anywhere().Ignore&lt;PreLobbyStage&gt;(),
        /// PreLobbyStage fails the first check, while LobbyStage passes through the null entry.
        /// Matching uses exact type equality, so a subclass of a type added with Stage&lt;T&gt; is
        /// not accepted.
        /// </summary>
        public bool IsSuitable(Type stageType)
        {
            if (IgnoredStageTypes.Contains(stageType))
            {
                return false;
            }

            if (StageTypes.Any(type => type == null || type == stageType))
            {
                return true;
            }

            return false;
        }
    }
}
