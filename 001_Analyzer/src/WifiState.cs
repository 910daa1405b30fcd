using System;

namespace Analyzer
{
    /// <summary>
    /// The state of the wifi interface named by a wifi_state sample (in lower case).
    /// </summary>
    internal class WifiState
    {
        /// <summary>
        /// The states the wifi collector reports (the list WifiAnalyzerTask accepts).
        /// </summary>
        internal enum States { unknown, idle, scanning, connecting, authenticating, connected, disconnecting, disconnected, unavailable, failed, disabled }

        internal States state;

        internal WifiState(string name)
        {
            if (name != null && Enum.IsDefined(typeof(States), name))
                state = (States)Enum.Parse(typeof(States), name);
            else
                state = States.unknown;
        }
    }
}
