/*
 * Binds a getter and a setter for one property of a ReflectComponent subclass T with value type U,
 * offering typed access and object-based access for callers that know only the name. PropertyType
 * pairs U with the id Type2Int.Default gives it.
 */
namespace Evtero
{
	using System;

    // Property value type wrapper (it should be able to distinguish different CLR types)
    public struct PropertyType 
    {
        public Type Type;
        public int TypeId;

        public PropertyType(Type type, int typeId)
        {
            Type = type;
            TypeId = typeId;
        }
    }

    // Property holder with typed value
    class PropertyHolder<T, U> : IPropertyHolder<U> where T : ReflectComponent
    {

        public PropertyHolder(Action<T, U> setter, Func<T, U> getter, U defaultValue)
        {
	        this.propertyType = new PropertyType(typeof(U), Type2Int.Default.GetId<U>());
	        this.defaultValue = defaultValue;
            this.setter = setter;
            this.getter = getter;
        }

        public PropertyType PropertyType { get { return propertyType; } }

        public void Set(ReflectComponent instance, U value)
        {
            // The instance cast throws InvalidCastException when the object is not a T.
            setter((T)instance, value);
        }

        public U Get(ReflectComponent instance)
        {
            return getter((T)instance);
        }

        public void SetObject(ReflectComponent instance, object value)
        {
            // Unboxing null into a value-type U throws NullReferenceException, and a value of
            // another type throws InvalidCastException.
            setter((T)instance, (U)value);
        }

        public object GetObject(ReflectComponent instance)
        {
            // Value-type results are boxed here.
            return getter((T)instance);
        }

        public object DefaultObject { get { return defaultValue; } }

        public U DefaultValue { get { return defaultValue; } }

        readonly PropertyType propertyType;
        readonly U defaultValue;
        readonly Action<T, U> setter;
        readonly Func<T, U> getter;
    }
}
