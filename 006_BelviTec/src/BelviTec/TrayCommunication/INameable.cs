namespace BelviTec.TrayCommunication
{
    /// <summary>
    /// Interface that allows a class to be named
    /// </summary>
    public interface INameable
    {
        /// <summary>
        /// Implementers must let the name be both read and replaced.
        /// </summary>
        string Name { get; set; }
    }
}
