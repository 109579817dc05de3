namespace DorveLia_Models.Entities
{
    /// <summary>
    /// One line of an order; Order.OrderItems lists them.
    /// </summary>
    public class OrderDetail
    {
        public Guid OrderDetailId { get; set; }
        public Guid OrderId { get; set; }
        public Guid? ProductId { get; set; }
        public Product? Product { get; set; }
        public int Quantity { get; set; }
        public decimal Rate { get; set; }
        public decimal UnitPrice { get; set; }
    }
}
