using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DSAUtility;

namespace DSARestService
{
    /// <summary>
    /// The sessions of the running service, shared by the REST and WCF services. A session lives
    /// until it is removed or purged SESSION_LIFETIME_HOURS after its creation.
    /// </summary>
    public class SessionsContainer
    {
        private const int SESSION_LIFETIME_HOURS = 8;

        private static readonly SessionsContainer _instance = new SessionsContainer();

        private readonly ConcurrentDictionary<ulong, Session> _sessions = new ConcurrentDictionary<ulong, Session>();
        private long _lastSessionId;

        private SessionsContainer()
        {
        }

        public static SessionsContainer GetInstance()
        {
            return _instance;
        }

        public IDictionary<ulong, Session> Sessions => _sessions;

        /// <summary>
        /// Ids count up from 1 for each start of the service.
        /// </summary>
        public Session AddNewSession(UserLanguage userLanguage)
        {
            var session = new Session((ulong)Interlocked.Increment(ref _lastSessionId), userLanguage);
            _sessions[session.Id] = session;
            DsaUtility.Logging.TraceInformation(string.Format("Added session {0}", session), GetType());
            return session;
        }

        public void RemoveSession(ulong sessionId)
        {
            if (_sessions.TryRemove(sessionId, out _))
            {
                DsaUtility.Logging.TraceInformation(string.Format("Removed session {0}", sessionId), GetType());
            }
        }

        public void PurgeSessions()
        {
            var oldest = DateTime.UtcNow.AddHours(-SESSION_LIFETIME_HOURS);
            foreach (var session in _sessions.Values.Where(s => s.Created < oldest).ToList())
            {
                RemoveSession(session.Id);
            }
        }
    }
}
