namespace DSACore.Models
{
    /// <summary>
    /// The tree of SystemGather.xml: what the system report gathers and how.
    /// </summary>
    public class SystemGather
    {
        public SystemGatherNode RootNode { get; } = new SystemGatherNode();
    }
}
