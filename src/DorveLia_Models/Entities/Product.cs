/*
 * A product with a code, a name, a soft-delete flag and a creation time.
 */
namespace DorveLia_Models.Entities
{
    public class Product
    {
        public Guid ProductId { get; set; }
        public string ProductCode { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
