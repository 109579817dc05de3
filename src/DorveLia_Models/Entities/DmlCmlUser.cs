/*
 * A record with an optional customer type and an optional city.
 */
namespace DorveLia_Models.Entities
{
    public class DmlCmlUser
    {
        public Guid DmlCmlUserId { get; set; }
        public string? CustomerType { get; set; }
        public string? City { get; set; }
    }
}
