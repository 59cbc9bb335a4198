/*
 * An empty, instantiable class that declares no members.
 */
namespace Slots.Common.Constants
{
    public class ApplicationConstants
    {
    }
}
