using System;

namespace DSACore.Interfaces
{
    /// <summary>
    /// The clock, so that tests can fix the time that is written.
    /// </summary>
    public interface ITime
    {
        DateTime UtcNow { get; }
    }
}
