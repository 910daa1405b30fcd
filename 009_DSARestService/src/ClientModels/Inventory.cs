namespace DSARestService.ClientModels
{
    /// <summary>
    /// This is only for internal use of the client app. Not the DSA server
    /// </summary>
    class Inventory
    {
        public string Name { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// Version is kept as plain text, not parsed into a version type.
        /// </summary>
        public string CurrentDriverVersion { get; set; }

        /// <summary>
        /// Stays null unless assigned, since no constructor sets it.
        /// </summary>
        public AvailableUpdate UpdatedDriver { get; set; }
    }
}
