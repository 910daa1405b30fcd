// Stands in for the WPFLocalizeExtension package's LocExtension: the text of a key of the form
// Assembly:Dictionary:Key (e.g. BelviTec:Resources:Common_Yes), read from that assembly's resources.
using System.Linq;
using System.Reflection;
using System.Resources;
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Extensions
{
    public class LocExtension
    {
        public LocExtension()
        {
        }

        public LocExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        /// <summary>
        /// Reads the key from the assembly's resources whose name ends in ".Dictionary.resources", for
        /// LocalizeDictionary.Instance.Culture (falling back to the neutral resources as a ResourceManager does),
        /// ignoring the key's case as the package's resx provider does by default.
        /// False, with the default value, when the dictionary has no such key.
        /// </summary>
        public bool ResolveLocalizedValue<T>(out T resolvedValue)
        {
            var parts = Key.Split(':');
            var assembly = Assembly.Load(parts[0]);
            var resources = assembly.GetManifestResourceNames().First(name => name.EndsWith("." + parts[1] + ".resources"));
            var manager = new ResourceManager(resources.Substring(0, resources.Length - ".resources".Length), assembly) { IgnoreCase = true };
            var value = manager.GetObject(parts[2], LocalizeDictionary.Instance.Culture);
            resolvedValue = value is T found ? found : default(T);
            return value is T;
        }
    }
}
