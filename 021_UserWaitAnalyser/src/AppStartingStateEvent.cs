/*
 * A plain record of one app-starting state event: public fields only, with no constructor or
 * logic.
 */
using System;

namespace UserWaitAnalyser
{
    public class AppStartingStateEvent
    {
        public DateTime eventTime;
        public Double duration;

        public String fgAppExeName;
        public String mouseState;
        public Double appLaunchWaitState;
        public Double appLaunchAppStartingState;
    }
}
