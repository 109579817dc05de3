/*
 * A state entity with a name, keyed by a Guid.
 */
namespace DorveLia_Models.Entities
{
    public class State
    {
        public Guid StateId { get; set; }
        public string StateName { get; set; } = string.Empty;
    }
}
