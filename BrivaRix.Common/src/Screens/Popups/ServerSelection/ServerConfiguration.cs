namespace BrivaRix.Common.Screens.Popups.ServerSelection
{
    /// <summary>
    /// A simple model to represent a server configuration.
    /// </summary>
    public class ServerConfiguration
    {
        /// <summary>
        /// Name of the stage. I.e.: PROD, QA, ...
        /// </summary>
        public string StageName { get; set; }

        /// <summary>
        /// Flag that mark stage as selected.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Base path of the server.
        /// </summary>
        public string BasePath { get; set; }
    }
}
