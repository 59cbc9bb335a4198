/*
 * Builds scene objects from scene-file data: ResolveType maps a type name to a SceneObject
 * subclass and caches the answer, Create instantiates it through the richest constructor it has,
 * and ApplyProperties writes the file's values onto it. Values can arrive as Json.NET tokens or as
 * plain objects. Normalize turns tokens into dictionaries, lists and primitives, and ConvertValue
 * turns those into the property's type, including vectors, sizes, rectangles and colours.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Evtero.Content;
using Newtonsoft.Json.Linq;

namespace Evtero.Scene
{
    /// <summary>
    /// What both scene builders share: finding a scene object class by the name a scene file
    /// gives, making an instance of it, and setting its properties from the file's values.
    /// </summary>
    internal static class SceneObjectFactory
    {
        /// <summary>
        /// Cache keyed by the format prefix plus the name, so "1:Button" and "2:Button" can resolve
        /// to different classes. Unknown names are stored as null, so later lookups for that key
        /// return null without scanning again. All access happens under a lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        /// <summary>
        /// The scene object class of that name (short or full) among the loaded assemblies;
        /// SceneObject for an empty name, null for an unknown one. Where the engine has a class of
        /// that name in both scene formats (Button, CheckBox ...), the one of the given format
        /// wins; the engine's classes win over namesakes elsewhere.
        /// </summary>
        public static Type ResolveType(string name, bool secondFormat)
        {
            if (string.IsNullOrEmpty(name))
            {
                return typeof(SceneObject);
            }
            // The format is part of the key because the same name can resolve to a different class
            // in each format.
            var key = (secondFormat ? "2:" : "1:") + name;
            lock (_types)
            {
                Type type;
                if (_types.TryGetValue(key, out type))
                {
                    return type;
                }
                // Rank is 0 for a class outside the engine's assembly, 1 for an engine class of
                // the other format and 2 for an engine class of the requested format. For example,
                // "Button" with secondFormat true picks Evtero.SceneV2.Button (2) over
                // Evtero.Scene.Button (1) and over a namesake in another assembly (0).
                int best = -1;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] candidates;
                    try
                    {
                        candidates = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        // When some types in an assembly fail to load, the ones that did load are
                        // still searched; the failed entries are null and are skipped below.
                        candidates = e.Types;
                    }
                    foreach (var candidate in candidates)
                    {
                        // A candidate must be concrete, derive from SceneObject and match the name
                        // either by its simple name or by its full name.
                        if (candidate == null || candidate.IsAbstract || !typeof(SceneObject).IsAssignableFrom(candidate) ||
                            (candidate.FullName != name && candidate.Name != name))
                        {
                            continue;
                        }
                        int rank = 0;
                        if (candidate.Assembly == typeof(SceneObject).Assembly)
                        {
                            // The format is taken from the namespace prefix, compared ordinally.
                            bool isSecond = candidate.Namespace != null && candidate.Namespace.StartsWith("Evtero.SceneV2", StringComparison.Ordinal);
                            rank = isSecond == secondFormat ? 2 : 1;
                        }
                        // Because the comparison is strict, the first class found wins among
                        // classes of equal rank.
                        if (rank > best)
                        {
                            best = rank;
                            type = candidate;
                        }
                    }
                }
                // If nothing matched, type is still null from the failed TryGetValue, and null is
                // cached.
                _types[key] = type;
                return type;
            }
        }

        /// <summary>
        /// Makes an instance through its (Game, IContentManager) constructor, or failing that its
        /// (Game) or parameterless one.
        /// </summary>
        public static SceneObject Create(Type type, Game game, IContentManager contentManager)
        {
            // Constructors are tried in a fixed order, and the first one that exists is used. If
            // none of the listed signatures exist, the parameterless constructor is required, and
            // Activator throws without it.
            if (type.GetConstructor(new[] { typeof(Game), typeof(IContentManager) }) != null)
            {
                return (SceneObject)Activator.CreateInstance(type, game, contentManager);
            }
            if (type.GetConstructor(new[] { typeof(Game), typeof(IContentManager), typeof(string) }) != null)
            {
                // The third argument is passed as null.
                return (SceneObject)Activator.CreateInstance(type, game, contentManager, null);
            }
            if (type.GetConstructor(new[] { typeof(Game) }) != null)
            {
                return (SceneObject)Activator.CreateInstance(type, game);
            }
            return (SceneObject)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Sets each value on the object: "Id", the model's geometry and colour, "TouchArea", and
        /// otherwise the public property of that name (a dictionary value fills the property's
        /// own object, e.g. "TextLineRenderer"). Unknown names are skipped.
        /// </summary>
        public static void ApplyProperties(SceneObject target, IDictionary<string, object> properties)
        {
            if (properties == null)
            {
                return;
            }
            foreach (var pair in properties)
            {
                // Values are normalized first, so the cases below see dictionaries and lists
                // rather than JSON tokens.
                var value = Normalize(pair.Value);
                switch (pair.Key)
                {
                    case "Id":
                        // A null Id resets the object to the default FastString.
                        target.Id = value != null ? new FastString(value.ToString()) : default(FastString);
                        break;
                    case "Position":
                    case "Size":
                    case "Scale":
                    case "Origin":
                    case "Skew":
                    case "Angle":
                    case "Color":
                    case "HPositionAlignment":
                    case "VPositionAlignment":
                        // These keys go to the object's Model rather than to the object itself.
                        SetMember(target.Model, pair.Key, value);
                        break;
                    case "TouchArea":
                    case "TouchableArea":
                        // Either spelling sets the rectangle and also makes the object touchable.
                        // A null value gives the default Rectangle and still sets IsTouchable.
                        target.TouchableArea = (Rectangle)ConvertValue(value, typeof(Rectangle));
                        target.IsTouchable = true;
                        break;
                    default:
                        SetMember(target, pair.Key, value);
                        break;
                }
            }
        }

        private static void SetMember(object target, string name, object value)
        {
            // The lookup is case-sensitive. A name with no public instance property is ignored
            // silently.
            var property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null)
            {
                return;
            }
            var nested = value as IDictionary<string, object>;
            // A dictionary value is merged into the property's existing object, one member at a
            // time. This does not happen for the compound value types, whose dictionaries such as
            // {"x":1,"y":2} go through ConvertValue instead. It also does not happen when the
            // current value is null; that case falls through to a whole assignment.
            if (nested != null && !IsCompound(property.PropertyType) && property.CanRead)
            {
                var inner = property.GetValue(target);
                if (inner != null)
                {
                    foreach (var pair in nested)
                    {
                        SetMember(inner, pair.Key, Normalize(pair.Value));
                    }
                    return;
                }
            }
            // GetSetMethod() returns only a public setter, so properties with non-public setters
            // are left unchanged.
            if (property.CanWrite && property.GetSetMethod() != null)
            {
                property.SetValue(target, ConvertValue(value, property.PropertyType));
            }
        }

        private static bool IsCompound(Type type)
        {
            return type == typeof(Vector2D) || type == typeof(Size) || type == typeof(Rectangle) || type == typeof(Color);
        }

        /// <summary>
        /// JSON tokens become plain values, dictionaries and lists.
        /// </summary>
        private static object Normalize(object value)
        {
            var token = value as JToken;
            if (token == null)
            {
                return value;
            }
            var obj = token as JObject;
            if (obj != null)
            {
                var result = new Dictionary<string, object>();
                foreach (var property in obj.Properties())
                {
                    result[property.Name] = Normalize(property.Value);
                }
                return result;
            }
            var array = token as JArray;
            if (array != null)
            {
                var list = new List<object>();
                foreach (var item in array)
                {
                    list.Add(Normalize(item));
                }
                return list;
            }
            var jvalue = token as JValue;
            // Any other kind of token becomes null.
            return jvalue != null ? jvalue.Value : null;
        }

        public static object ConvertValue(object value, Type type)
        {
            value = Normalize(value);
            if (value == null)
            {
                // A null value gives the default for value types (zero, or an all-zero struct) and
                // null otherwise.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(FastString))
            {
                return new FastString(value.ToString());
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum)
            {
                // Enum names are matched without regard to case. Numbers are converted through
                // Int64, so a value of 2 gives the enum member with value 2.
                return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(Vector2D))
            {
                // A vector can come from {"x":..,"y":..}, from [x, y], or from a single number. A
                // single number fills both parts, so 3 becomes (3, 3).
                return new Vector2D(Number(value, 0, "x", "X"), Number(value, 1, "y", "Y"));
            }
            if (type == typeof(Size))
            {
                // Components are truncated toward zero by the int cast, so 10.7 becomes 10.
                return new Size((int)Number(value, 0, "w", "width", "Width"), (int)Number(value, 1, "h", "height", "Height"));
            }
            if (type == typeof(Rectangle))
            {
                return new Rectangle((int)Number(value, 0, "x", "X"), (int)Number(value, 1, "y", "Y"),
                    (int)Number(value, 2, "w", "width", "Width"), (int)Number(value, 3, "h", "height", "Height"));
            }
            if (type == typeof(Color))
            {
                return ToColor(value);
            }
            // Any other target type goes through Convert.ChangeType with invariant culture. This
            // throws for values it cannot convert.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A component of a compound value: by key from a dictionary, by position from a list.
        /// </summary>
        private static float Number(object value, int index, params string[] keys)
        {
            var dictionary = value as IDictionary<string, object>;
            if (dictionary != null)
            {
                // Keys are tried in the order given. The first present, non-null entry wins, and a
                // dictionary with none of the keys gives 0.
                foreach (var key in keys)
                {
                    object item;
                    if (dictionary.TryGetValue(key, out item) && item != null)
                    {
                        return Convert.ToSingle(Normalize(item), CultureInfo.InvariantCulture);
                    }
                }
                return 0;
            }
            var list = value as IList;
            if (list != null)
            {
                // A list that is too short gives 0 for the missing positions.
                return index < list.Count ? Convert.ToSingle(Normalize(list[index]), CultureInfo.InvariantCulture) : 0;
            }
            return Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A colour from "#AARRGGBB"/"#RRGGBB", from a packed ARGB number, or from r, g, b (and a)
        /// parts.
        /// </summary>
        private static Color ToColor(object value)
        {
            var text = value as string;
            if (text != null)
            {
                // TrimStart removes every leading '#' before the hex text is parsed.
                text = text.TrimStart('#');
                uint argb = uint.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                // Six or fewer hex digits mean there is no alpha, so full opacity is added.
                // "#FF8000" gives 0xFFFF8000, while "80FF0000" keeps alpha 0x80.
                return new Color(text.Length <= 6 ? argb | 0xff000000 : argb);
            }
            if (value is IDictionary<string, object> || value is IList)
            {
                var dictionary = value as IDictionary<string, object>;
                // A dictionary without an "a" or "A" key is fully opaque. Otherwise alpha comes
                // from that key, or from position 3 in a list.
                float a = dictionary != null && !dictionary.ContainsKey("a") && !dictionary.ContainsKey("A") ? 255 : Number(value, 3, "a", "A");
                // A list with only r, g and b would read alpha as 0 from Number, so it is forced
                // to 255 here.
                if (dictionary == null && ((IList)value).Count < 4)
                {
                    a = 255;
                }
                return new Color((byte)Number(value, 0, "r", "R"), (byte)Number(value, 1, "g", "G"), (byte)Number(value, 2, "b", "B"), (byte)a);
            }
            // A plain number is taken as packed ARGB exactly as given, with no alpha added.
            return new Color(Convert.ToUInt32(value, CultureInfo.InvariantCulture));
        }
    }
}
