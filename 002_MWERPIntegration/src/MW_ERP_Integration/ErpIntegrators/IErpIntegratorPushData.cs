/*
 * Declares the item master and BOM push calls; each returns a success flag, and every
 * implementation must assign errMsg.
 */
namespace MW_ERP_Integration.ErpIntegrators
{
    internal interface IErpIntegratorPushData
    {
        bool InvokeItemMasterPush(long processId, out string errMsg);
        bool InvokeBomPush(long processId, string tableName, out string errMsg);
    }
}
