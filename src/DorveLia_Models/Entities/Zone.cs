/*
 * A zone entity that holds only its key.
 */
namespace DorveLia_Models.Entities
{
    public class Zone
    {
        public Guid ZoneId { get; set; }
    }
}
