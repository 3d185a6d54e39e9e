/*
 * Treats both push operations as immediate successes with an empty message and contacts no
 * external system.
 */
using ADODB;
using static MW_ERP_Integration.ApplicationShared;
using static SharedCode;

namespace MW_ERP_Integration.ErpIntegrators
{
    class CadTalkIntegration: ErpIntegrator
    {
        public override bool InvokeBomPush(long processId, string tableName, out string errMsg)
        {
            errMsg = "";
            return true;
        }

        public override bool InvokeItemMasterPush(long processId, out string errMsg)
        {
            errMsg = "";
            return true;
        }
    }
}
