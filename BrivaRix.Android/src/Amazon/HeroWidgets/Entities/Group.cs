/*
 * Data holder for one JSON group: a name plus its Item array, filled by ConfigurationProvider's
 * deserialization.
 */
using System.Diagnostics.CodeAnalysis;

namespace BrivaRix.Android.Amazon.HeroWidgets.Entities
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "This is a DTO object")]
    internal class Group
    {
        public string GroupName { get; set; }
        public Item[] Items { get; set; }
    }
}
