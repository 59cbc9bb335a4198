// A plain stand-in of the Android API (no Android runs here): a boxed Java boolean.
namespace Java.Lang
{
    public sealed class Boolean : Object
    {
        public static readonly Boolean True = new Boolean(true);
        public static readonly Boolean False = new Boolean(false);

        public Boolean(bool value)
        {
            Value = value;
        }

        public bool Value { get; private set; }

        public static Boolean ValueOf(bool value)
        {
            return value ? True : False;
        }

        public override string ToString()
        {
            return Value ? "true" : "false";
        }
    }
}
