namespace DSAServiceHelper
{
    /// <summary>
    /// Has no members beyond an empty constructor.
    /// </summary>
    internal class Report
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Report" /> class.
        /// </summary>
        public Report()
        {
        }
    }
}
