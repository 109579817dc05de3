namespace DorveLia_Models.Entities
{
    /// <summary>
    /// One TM employee code with the mobile numbers of its TM, RM, ZM and BU.
    /// </summary>
    public class FieldMaster
    {
        public Guid FieldMasterId { get; set; }
        public string? TmEmpCode { get; set; }
        public string? TmMobNo { get; set; }
        public string? RmMobNo { get; set; }
        public string? ZmMobNo { get; set; }
        public string? BuMobNo { get; set; }
    }
}
