using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static MelnoTor.Tests.AdminTests;

namespace MelnoTor.Tests
{
    /// <summary>CommonController's masters and common screens through the running program.</summary>
    public class CommonTests
    {
        const string U = "UserID=4&RoleID=2&LanguageID=1";

        [Fact]
        public void CostCenterGetCopySaveDeleteMoveApprove()
        {
            Table(new[] {
                new object[] { "Common/GetCostCenterDetails?UserID=4&RoleID=2&LangID=1&CallType=1&CCID=50002&CCNodeID=8&SelectedNode=3", "spCOM_GetCostCenterDetails", 7, "50002|8|4|2|1|1|3" },
                new object[] { "Common/GetCopyNodeDetails?UserID=4&RoleID=2&LangID=1&CCID=50002&iParentID=3", "spCOM_GetCopyNodeDetails", 5, "50002|3|4|2|1" },
                new object[] { "Common/DeleteCostCenter?UserID=4&RoleID=2&LangID=1&CostCenterID=50002&ID=8", "spCOM_DeleteCostCenter", 5, "50002|8|4|2|1#7" },
                new object[] { "Common/DeleteAllComMaster?ID=8&CostCenterID=50002&UserID=4&RoleID=2&LangID=1", "spCOM_DeleteCostCenter", 5, "50002|8|2|4|1#7" },
                new object[] { "Common/MoveAllComMaster?ListOfID=8,9&TargetAccountID=3&CostCenterID=50002&RoleID=2&LangID=1", "spCOM_MoveCostCenter", 5, "50002|8,9|3|2|1#7" },
                new object[] { "Common/MoveAllComMaster?ListOfID=<XML/>&TargetAccountID=3&CostCenterID=50002&RoleID=2&LangID=1", "spCOM_MoveCostCenters", 5, "50002|3|<XML/>|2|1#7" },
                new object[] { "Common/MoveAboveAfterSelectedAccount?Accountid=8&TargetAccountID=3&RoleID=2&LanguageID=1&Flag=4&CostCenterID=50002", "spCOM_MoveAboveSelectedNode", 5, "50002|8|3|2|1#7" },
                new object[] { "Common/MoveAboveAfterSelectedAccount?Accountid=8&TargetAccountID=3&RoleID=2&LanguageID=1&Flag=5&CostCenterID=50002", "spCOM_MoveAfterCostCenter", 5, "50002|8|3|2|1#7" },
                new object[] { "Common/CopyCommon?NodeIDs=8,9&TargetAccountID=3&CostCenterID=50002&RoleID=2&LangID=1", "spCOM_CopyParentData", 5, "3|8,9|50002|2|1#7" },
                new object[] { "Common/ApproveCostCenter?" + U + "&UserName=ann&NodeID=8&CCID=50002&CurrentStatus=1&Remarks=ok&IsReject=false", "spCOM_ApproveCostCenter", 9, "8|50002|2|4|ann|ok|False|1|1#7" },
                new object[] { "Common/GetSameLevelCostCenterNodes?SelectedID=8&CostCenterID=50002&RoleID=2&LanguageID=1", "spCOM_GetSameLevelCostCenterNodes", 4, "50002|8|2|1" },
                new object[] { "Common/GetCostCenterLocalRefData?CCID=50002&SelectedValue=8&lst=1,2", "spCOM_GetCostCenterLocalRefData", 3, "50002|8|1,2" },
            });
            Echo("spCOM_GetNodeNames", 4);
            Assert.Equal("50002|Main|4|1", (string)Stack.Json(Stack.Get("api/Common/GetNodeNames?CCID=50002&DefaultValue=%22Main%22&CompanyID=1&UserID=4"))[0]["Args"]);
            Stack.Sql("CREATE TABLE IF NOT EXISTS com_cc50099(nodeid int, code text, name text); DELETE FROM com_cc50099; INSERT INTO com_cc50099 VALUES (5, 'Z1', 'Zone one')");
            Assert.Equal("Zone one", (string)Stack.Rows(Stack.Get("api/Common/GetCodeName?UserID=4&LangID=1&CostCenterID=50099&NodeID=5"))[0]["name"]);
        }

        [Fact]
        public void SaveAndQuickSaveAnswerTheProceduresMessage()
        {
            Proc("spCOM_SetCostCenter", 37, "OPEN rs1 FOR SELECT CASE WHEN p4 = 'G' THEN p23 ELSE 'Saved ' || p5 || ' in ' || p22 || ' by ' || p25 END AS \"ErrorMessage\"; \"RETURN_VALUE\" := 12;");
            string q = "?UserID=4&RoleID=2&LangID=1&CompanyGUID=cg1&UserName=ann";
            Assert.Equal("Saved Zone in 50002 by ann#12", A(Stack.Post("api/Common/SaveCostCenter" + q, new { CostCenterID = 50002, Code = "Z", Name = "Zone" })));
            Assert.Equal("cg1#-66", A(Stack.Post("api/Common/SaveCostCenter" + q, new { CostCenterID = 50002, Code = "G", Name = "Zone" })));
            Proc("spCOM_SaveCostCenterQuick", 15, "OPEN rs1 FOR SELECT 'Code ' || p5 || ' exists' AS \"ErrorMessage\"; \"RETURN_VALUE\" := -1;");
            Assert.Equal("Code Z exists#-1", A(Stack.Post("api/Common/SaveCostCenterQuick" + q, new { CostCenterID = 50002, Code = "Z", Name = "Zone" })));
        }

        [Fact]
        public void RibbonsWebAndMobile()
        {
            Proc("spADM_GetRibbonView", 6, "OPEN rs1 FOR SELECT p1 || '|' || p4 || '|' || p5 AS \"Args\"; \"RETURN_VALUE\" := 1;");
            Assert.Equal("4|1|0", A(Stack.Get("api/Common/GetRibbonViewWeb?UserID=4&RoleID=2&LangID=1&IsOffLine=0")));
            Assert.Equal("5|1|0", A(Stack.Get("api/Common/GetRibbonViewMobile?CompanyIndex=1&UserID=5&RoleID=2&LangID=1&IsOffLine=0")));
        }

        [Fact]
        public void ScreenInfoReferenceDataListViewsAndSummaries()
        {
            string sum = Q(string.Join("\u1377" + "9u", "1", "1", "2", "a@b", "b", "f", "0", "2026-01-02", "", "s", "50002", "0", "true")).Replace("%5B", "").Replace("%5D", "");
            Table(new[] {
                new object[] { "Common/GetDocumentViewScreenDetails?" + U + "&DocumentTypeID=5&Costcenterid=40001", "spCOM_GetDocumentViewScreenDetails", 4, "5|40001|4|1" },
                new object[] { "Common/GetColumnDefination?UserID=4&LangID=1&CostCenterID=50002", "spCOM_GetCostCenterColumnDefination", 2, "50002|1" },
                new object[] { "Common/GetReferenceData?param=" + Q(1, 50002, 8, "d", 0, "<XML></XML>", "", 1), "spCOM_GetReferenceData", 8, "1|50002|8|d|0|<XML></XML>||1" },
                new object[] { "Common/GetCostCenterGridViewList?" + U + "&CostCenterID=50002", "spCOM_GetCostCenterGridViewList", 4, "50002|4|2|1" },
                new object[] { "Common/GetCostCenterListViewDataByIDs?param=" + Q(50002, "8,9"), "spCOM_GetCostCenterListViewDataByIDs", 2, "50002|8,9" },
                new object[] { "Common/GetCostCenterQuickViewSummary?" + U + "&CostCenterID=50002&NodeID=8&ShowInCCID=2&DocDate=d&CCXML=x&AccountID=9&QuickViewID=3", "spCOM_GetCostCenterQuickViewSummary", 10, "50002|8|2|d|x|9|3|4|2|1" },
                new object[] { "Common/GetCostCenterSummary?sp=1&" + U + "&strData=" + sum, "spCom_GetCostCenterSummary", 16, "1|1|2|a#b|b|f|0|01/02/2026 00:00:00|-|s|4|1|50002|0|True|2" },
            });
            Echo("spCOM_GetCostCenterListViewData", 2);
            Assert.Equal("50002|1", A(Stack.Post("api/Common/GetCostCenterListViewData", new { p1 = "[50002,1]" })));
        }

        [Fact]
        public void ScreenInfoOf170TakesTheUsedColumnsOf39()
        {
            Proc("spCOM_GetCostCenterScreenDetails", 4, "OPEN rs1 FOR SELECT * FROM (VALUES (p1, 'Name', true), ('39', 'Extra', true), ('39', 'LinkCostCenterDetail', true), ('39', 'Unused', false)) "
                + "AS t(\"CostCenterID\", \"CostCenterColName\", \"IsColumnInUse\") WHERE p1 = '39' OR t.\"CostCenterID\" = p1; \"RETURN_VALUE\" := 1;");
            var names = Stack.Rows(Stack.Get("api/Common/GetScreenInfo?" + U + "&CostCenterID=170")).Select(r => (string)r["CostCenterColName"]);
            Assert.Equal(new[] { "Name", "Name", "Extra" }, names);
            Assert.Equal(new[] { "Name" }, Stack.Rows(Stack.Get("api/Common/GetScreenInfo?" + U + "&CostCenterID=50002")).Select(r => (string)r["CostCenterColName"]));
        }
    }
}
