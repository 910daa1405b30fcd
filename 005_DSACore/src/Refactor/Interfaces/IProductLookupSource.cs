using DSADownloadCenter.DownloadCenterTypes;

namespace DSACore.Refactor.Interfaces
{
    /// <summary>
    /// Maps a board model to a catalogue product id for the given environment.
    /// </summary>
    public interface IProductLookupSource
    {
        int GetProductId(string model, Environment environment);
    }
}
