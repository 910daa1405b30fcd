namespace DSACore.Models
{
    /// <summary>
    /// An inventory entry (name and value) that is kept out of the report; RemoveParent also drops
    /// the node that holds it.
    /// </summary>
    public class SystemInventoryException
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public bool RemoveParent { get; set; }
    }
}
