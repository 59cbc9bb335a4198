/*
 * One pay table entry, an id with a name, as StartGameResponse lists them.
 */
namespace Slots.Common.Plugin.Model
{
    public class PayTableItem
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
