namespace Intel.DCA.Common
{
    /// <summary>
    /// The analyzer policy as PolicyManager reads it from Policy.xml (the XML form of this class): the
    /// settings of the tasks that take them from the policy. A section the file leaves out stays null, a
    /// number 0.
    /// </summary>
    public class PolicyContent
    {
        public FpsConfig FpsConfig { get; set; }

        public textFileExtractorConfig TextExtractConfig { get; set; }

        public GenericSQLATLConfig SQLATLConfig { get; set; }

        /// <summary>
        /// Every how many runs the driver detection task scans the devices.
        /// </summary>
        public int DriverDetectionFrequency { get; set; }
    }
}
