/*
 * A price zone entity that holds only its key.
 */
namespace DorveLia_Models.Entities
{
    public class PriceZone
    {
        public Guid PriceZoneId { get; set; }
    }
}
