using System;
using DSAUtility;

namespace DSARestService
{
    /// <summary>
    /// One client's run of scan, download and install. Its id is what the client and the service
    /// helper pass back on every later call.
    /// </summary>
    public class Session
    {
        public ulong Id { get; }

        public UserLanguage UserLanguage { get; }

        /// <summary>
        /// UTC time of creation; old sessions are purged by it.
        /// </summary>
        public DateTime Created { get; }

        public SessionData SessionData { get; }

        public Session(ulong id, UserLanguage userLanguage)
        {
            Id = id;
            UserLanguage = userLanguage;
            Created = DateTime.UtcNow;
            SessionData = new SessionData(id);
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}, created {2:u})", Id, UserLanguage, Created);
        }
    }
}
