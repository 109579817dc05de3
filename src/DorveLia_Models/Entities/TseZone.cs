/*
 * A TSE zone entity that holds only its key.
 */
namespace DorveLia_Models.Entities
{
    public class TseZone
    {
        public Guid TseZoneId { get; set; }
    }
}
