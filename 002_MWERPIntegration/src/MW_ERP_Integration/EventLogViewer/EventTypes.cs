/*
 * Numbers event kinds from one, so the default value zero matches no member.
 */
namespace MW_ERP_Integration.EventLogViewer
{
    internal enum EventTypes
    {
        ItemMaster = 1,
        BOM = 2,
        BomComponent = 3,
        Flag = 4
    }
}
