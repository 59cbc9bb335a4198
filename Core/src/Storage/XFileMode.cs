/*
 * Chooses how XFile.Open opens a file: for reading, or created anew for writing.
 */
namespace Core.Storage
{
    public enum XFileMode
    {
        ReadOnly,
        WriteOnly
    }
}
