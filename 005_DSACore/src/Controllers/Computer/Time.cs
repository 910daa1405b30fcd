using System;
using DSACore.Interfaces;

namespace DSACore.Controllers.Computer
{
    /// <summary>
    /// The system clock.
    /// </summary>
    public class Time : ITime
    {
        public DateTime UtcNow => DateTime.UtcNow;
    }
}
