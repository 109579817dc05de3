/*
 * A CFA record holding only a name, keyed by a Guid.
 */
namespace DorveLia_Models.Entities
{
    public class CfaMaster
    {
        public Guid CfaMasterId { get; set; }
        public string CfaName { get; set; } = string.Empty;
    }
}
