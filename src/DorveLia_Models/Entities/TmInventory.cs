namespace DorveLia_Models.Entities
{
    /// <summary>
    /// Stock of one batch of a product held under a TM code.
    /// </summary>
    public class TmInventory
    {
        public Guid TmInventoryId { get; set; }
        public string TmCode { get; set; } = string.Empty;
        public string ProductCode { get; set; } = string.Empty;
        public string BatchNo { get; set; } = string.Empty;
        public int Qty { get; set; }
        public bool IsDeleted { get; set; }
    }
}
