using System.Resources;

namespace DSARestService.Resources
{
    /// <summary>
    /// The texts of Resources.resx, in the UI culture of the calling thread.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager _resourceManager = new ResourceManager("DSARestService.Resources.Resources", typeof(Resources).Assembly);

        internal static string UnknownDeviceName => _resourceManager.GetString("UnknownDeviceName");
    }
}
