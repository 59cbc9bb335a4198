/*
 * Holds one executor's parameter list read from an ExecutorParameters element and turns it into
 * call arguments for a given outcome. ParseParameters stores the stateContainer attribute as
 * MethodName and one StateFieldDescription per child element. GetParameters later formats each
 * description's Win or Lose pattern with the player's selection, keeping the parsed order.
 */
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Slots.Common.Plugin.Model;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public class ExecutorContext
    {
        public string MethodName { get; set; }

        /// <summary>
        /// Uses the response's amount and userSelection, with the same rule as the overload below.
        /// </summary>
        public virtual object[] GetParameters(BonusLevelResponse response)
        {
            return m_parameters
                .Select(param => response.amount > 0 ? string.Format(param.Win, response.userSelection) : string.Format(param.Lose, response.userSelection))
                .Cast<object>().ToArray();
        }

        /// <summary>
        /// An amount above zero picks Win, and zero or less picks Lose; the selection fills {0}.
        /// For example, Win "item{0}_win" with selection 2 and amount 5 gives "item2_win". An empty
        /// pattern yields an empty string.
        /// </summary>
        public virtual object[] GetParameters(int selection, double amount)
        {
            return m_parameters
                .Select(param => amount > 0 ? string.Format(param.Win, selection) : string.Format(param.Lose, selection))
                .Cast<object>().ToArray();
        }

        private readonly List<StateFieldDescription> m_parameters = new List<StateFieldDescription>();
        private readonly Dictionary<string, AbstractAction> m_runtimeActions = new Dictionary<string, AbstractAction>();

        /// <summary>
        /// Returns the field itself, so callers adding entries change this context's actions.
        /// </summary>
        public Dictionary<string, AbstractAction> RuntimeActions 
        {
          get { return m_runtimeActions; }
        }

        public StateFieldDescription this[int index]
        {
            get
            {
                return m_parameters[index];
            }
        }

        public int Count
        {
            get
            {
                return m_parameters.Count;
            }
        }



        /// <summary>
        /// Appends to the existing list, so parsing twice doubles the parameters.
        /// </summary>
        public void ParseParameters(XmlNode element)
        {
            MethodName = element.Attribute("stateContainer");
            foreach (XmlNode parameterNode in element.Elements())
            {
                var paramDescr = new StateFieldDescription
                                     {
                                         Win = ParseProperty(parameterNode, "win"),
                                         Lose = ParseProperty(parameterNode, "lose"),
                                         Value = ParseProperty(parameterNode, "value"),
                                         Key = ParseProperty(parameterNode, "name"),
                                         ExtraWin = ParseProperty(parameterNode, "extraWin"),
                                         ExtraLose = ParseProperty(parameterNode, "extraLose"),
                                         Undefined = ParseProperty(parameterNode, "undefined"),
                                         WinDim = ParseProperty(parameterNode, "winDim"),
                                         LoseDim = ParseProperty(parameterNode, "loseDim"),
                                         Selection = ParseProperty(parameterNode, "selection")
                                     };
                m_parameters.Add(paramDescr);
            }
        }


        /// <summary>
        /// Missing attributes become empty strings, so GetParameters never hands string.Format a
        /// null pattern.
        /// </summary>
        private static string ParseProperty(XmlNode e, string key)
        {
            string prop = e.Attribute(key);
            return prop ?? string.Empty;
        }
    }
}
