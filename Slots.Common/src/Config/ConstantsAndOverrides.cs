namespace Slots.Common.Config
{
    public static class ConstantsAndOverrides
    {
        /// <summary>
        /// Where downloaded machines are kept; the platform sets it at start.
        /// </summary>
        public static string ExternalContentFolder { get; set; }
    }
}
