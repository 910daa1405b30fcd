/*
 * Plain data holders describing the current product: its product line, product name and operating
 * system, each with an id and a name, plus the IsIntelMotherboard flag.
 */
using BelviTec.Installation.SecondInstance;

namespace BelviTec.repository
{
    public class CurrentProduct
    {
        public ProductLine ProductLine { get; set; }
        public ProductName ProductName { get; set; }
        public OperatingSystem OperatingSystem { get; set; }
        public bool IsIntelMotherboard { get; set; }
    }

    public class ProductLine
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class ProductName
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Inside BelviTec.repository, the unqualified name OperatingSystem resolves to this class
    /// rather than System.OperatingSystem, because types in the enclosing namespace take precedence
    /// over types brought in by using directives.
    /// </summary>
    public class OperatingSystem
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
