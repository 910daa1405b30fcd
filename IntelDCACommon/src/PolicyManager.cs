using System.IO;
using System.Xml.Serialization;
using Intel.DCA.Config;

namespace Intel.DCA.Common
{
    /// <summary>
    /// The analyzer policy of this machine: Policy.xml in the collector's data folder
    /// (Folders.DefaultDataPathStr), the XML form of PolicyContent. Without that file there is no
    /// policy, and each task goes on as its code says for a null policy.
    /// </summary>
    public class PolicyManager
    {
        private const string PolicyFileName = "Policy.xml";

        private static readonly PolicyManager instance = new PolicyManager();

        private readonly object policyLock = new object();

        private PolicyContent policy;

        private bool loaded;

        public static PolicyManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The policy as last read (read on first use), or null without a policy file.
        /// </summary>
        public PolicyContent Policy
        {
            get { return GetPolicyContent(false); }
        }

        /// <summary>
        /// The policy, read anew from the file when reload is set. Null without a policy file; a file
        /// that is not a PolicyContent in XML throws.
        /// </summary>
        public PolicyContent GetPolicyContent(bool reload)
        {
            lock (policyLock)
            {
                if (reload || !loaded)
                {
                    string file = Path.Combine(Folders.DefaultDataPathStr, PolicyFileName);
                    policy = null;
                    if (File.Exists(file))
                    {
                        using (FileStream stream = File.OpenRead(file))
                        {
                            policy = (PolicyContent)new XmlSerializer(typeof(PolicyContent)).Deserialize(stream);
                        }
                    }
                    loaded = true;
                }
                return policy;
            }
        }
    }
}
