/*
 * Gives each integration kind an explicit number, with zero as the Undefined default.
 */
namespace MW_ERP_Integration.ErpIntegrators
{
    internal enum EnumIntegrations
    {
        Undefined = 0,
        NotFound = 1,
        CadLink = 2,
        CadTalk = 3,
    }
}
