/*
 * Exception that signals a driver install finished but needs an immediate reboot;
 * InstallFlowController rethrows it past its general error handling so no further queued drivers
 * install.
 */
using System;
using System.Runtime.Serialization;

namespace BelviTec.Installation
{
    [Serializable]
    public class ImmediateRebootException : Exception
    {
        public ImmediateRebootException()
        { }

        public ImmediateRebootException(string message)
            : base(message)
        { }

        public ImmediateRebootException(string message, Exception inner)
            : base(message, inner)
        { }

        protected ImmediateRebootException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
