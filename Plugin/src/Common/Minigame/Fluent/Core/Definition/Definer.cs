using System.Collections.Generic;
using System.Linq;

namespace Plugin.Common.Minigame.Fluent.Core.Definition
{
    /// <summary>
    /// Names a mini-game defines, with the areas each was defined on. Eval gives a name's value,
    /// or the name itself when it is not defined (a plain path or id).
    /// </summary>
    public class Definer : IDefiner, IOnSingleAreaDefiner, IOnAreasDefiner
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly Dictionary<string, List<string>> _areas = new Dictionary<string, List<string>>();
        private string[] _currentAreas = new string[0];

        public IDefiner The(string name, string value)
        {
            _values[name] = value;
            if (!_areas.ContainsKey(name))
            {
                _areas[name] = new List<string>();
            }
            _areas[name].AddRange(_currentAreas.Except(_areas[name]));
            return this;
        }

        public IDefiner On(string area)
        {
            return On(new[] { area });
        }

        public IDefiner On(params string[] areas)
        {
            _currentAreas = areas;
            return this;
        }

        public string Eval(string name)
        {
            string value;
            return name != null && _values.TryGetValue(name, out value) ? value : name;
        }

        public IEnumerable<string> AreasFor(string name)
        {
            List<string> areas;
            return _areas.TryGetValue(name, out areas) ? areas : Enumerable.Empty<string>();
        }
    }
}
