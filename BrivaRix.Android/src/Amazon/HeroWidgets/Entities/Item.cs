/*
 * Data holder for one JSON entry within a Group, carrying three strings that deserialization fills
 * by matching property names.
 */
using System.Diagnostics.CodeAnalysis;

namespace BrivaRix.Android.Amazon.HeroWidgets.Entities
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "This is a DTO object")]
    internal class Item
    {
        public string Text { get; set; }
        public string Image { get; set; }
        public string Screen { get; set; }
    }
}
