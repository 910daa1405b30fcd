/*
 * Holds a board's model, the Id that detection sends to Download Center queries, and the IsIntel
 * flag that decides whether that Id is used.
 */
namespace DSACore.Models
{
    public class IntelMotherboard
    {
        public int Id { get; set; }
        public string Model { get; set; }
        public bool IsIntel { get; set; }
    }
}
