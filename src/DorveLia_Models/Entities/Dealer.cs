/*
 * A dealer entity that holds only its key; Order.DealerId references it.
 */
namespace DorveLia_Models.Entities
{
    public class Dealer
    {
        public Guid DealerId { get; set; }
    }
}
