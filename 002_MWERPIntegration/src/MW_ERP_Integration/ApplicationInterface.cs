/*
 * Declares the operations a host application must supply: showing item master tools, pushing and
 * checking item master and BOM data, selecting a BOM, viewing the event log and user options, and
 * releasing a license.
 */
using System;

namespace MW_ERP_Integration
{
    public interface ApplicationInterface
    {
        void ShowAdminToolItemMaster();
        void PushItemMasterData(string UidList);
        void PushBomData(long docUid, string parFile);
        string SelectBom();
        bool IsOkToPassBomInfo(Int64 docUid, ref string errMsg);
        void ItemMasterAlreadyInErp(string UidList);
        void ShowEventLog(Int64 docUid);
        void ShowUserOptions();
        void CheckItemMasterData(Int64 docUid);
        void CheckBOMData(Int64 docUid);
        void ReleaseLicense();
    }
}
