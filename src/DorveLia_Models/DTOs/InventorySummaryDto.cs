using System.ComponentModel.DataAnnotations.Schema;

namespace DorveLia_Models.DTOs
{
    /// <summary>
    /// One row of ProductRepository's stock query: the quantity left of a batch under a TM code.
    /// </summary>
    public class InventorySummaryDto
    {
        [Column("tmcode")]
        public string TmCode { get; set; } = string.Empty;
        [Column("productcode")]
        public string ProductCode { get; set; } = string.Empty;
        [Column("batchno")]
        public string BatchNo { get; set; } = string.Empty;
        [Column("qty")]
        public long Qty { get; set; }
    }
}
