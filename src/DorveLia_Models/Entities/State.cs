namespace DorveLia_Models.Entities
{
    public class State
    {
        public Guid StateId { get; set; }
    }
}
