/*
 * WCF service contract with one operation that returns a culture name from a language setting and
 * the current culture name.
 */
using DSACore;
using DSAUtility;
using System.ServiceModel;

namespace DSACommunicationService {
    [ServiceContract]
    public interface ILocalization {
        [OperationContract]
        string GetCultureFromLanguageSetting(LanguageSetting languageSetting, string currentCultureName);
    }
}
