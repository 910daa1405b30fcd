using System.Threading.Tasks;

namespace DSACore.Interfaces
{
    /// <summary>
    /// Maps a board model to a catalogue product id; the settings choose the environment.
    /// </summary>
    public interface IProductLookupSource
    {
        Task<int> GetProductId(string model, ISettings settings);
    }
}
