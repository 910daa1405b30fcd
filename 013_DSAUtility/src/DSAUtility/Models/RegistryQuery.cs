/*
 * Holds the hive, subkey path and value name that RegistryController.SplitRegistryPath extracts
 * from a textual registry path.
 */
using Microsoft.Win32;

namespace DSAUtility.Models
{
	public class RegistryQuery
  {
    public RegistryHive Hive { get; set; }

    public string Key { get; set; }

    public string ValueName { get; set; }

    public RegistryQuery(RegistryHive hive, string key, string valueName)
	  {
      this.Hive = hive;
      this.Key = key;
      this.ValueName = valueName;
	  }
  }
}
