/*
 * Holds the fields of a ZIP end-of-central-directory record, which has a fixed 22-byte part
 * followed by a variable-length comment.
 */
namespace Evtero.Zip
{
    class EndOfCentralDir
    {
        public static int Signature { get { return 0x06054B50; } }
        public static int BaseSize { get { return 22; } }

        public int NumOfThisDisc { get; set; }
        public int StartCentralDirDisc { get; set; }
        public int EntriesOnThisDisc { get; set; }
        public int EntriesInCentralDir { get; set; }
        public int SizeOfCentralDir { get; set; }
        public int OffsetOfCentralDir { get; set; }
        public long OffsetOfFile { get; set; }
        public int CommentLength { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// The record's total length: with a 10-byte comment, SizeOf is 22 + 10 = 32.
        /// </summary>
        public int SizeOf { get { return BaseSize + CommentLength; } }
    }
}
