/*
 * Abstract base that makes each integrator supply its own BOM push and item master push, each
 * reporting success and an error message.
 */
namespace MW_ERP_Integration.ErpIntegrators
{
    abstract class ErpIntegrator: IErpIntegratorPushData
    {
        public abstract bool InvokeBomPush(long processId, string tableName, out string errMsg);
        public abstract bool InvokeItemMasterPush(long processId, out string errMsg);
    }
}
