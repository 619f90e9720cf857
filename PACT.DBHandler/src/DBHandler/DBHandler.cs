/*
 * Turns named calls from the controllers into stored procedure runs. Most public members hand
 * their CompanyIndex and list unchanged to one of three private helpers, and the members differ
 * only in the fixed procedure name and in which helper, and so which General method, they use.
 * Each helper call builds a fresh General, so no General object outlives a call, and the handler
 * keeps no state besides IsReportDB, which nothing here reads. A few members bypass procedures and
 * run T-SQL text the caller supplies, and one GetAccessRights overload picks between the two paths
 * by its Type. The order and types of the list items are a contract with each procedure alone;
 * nothing here checks them.
 */
using System;
using System.Collections;
using System.Data;
using MelnoTor._0.Common;

namespace PACT.DBHandler
{
    // The database gateway of the controllers. Each member runs one stored procedure of the company database
    // through MelnoTor._0.Common.General with the list the caller built: a DataSet result comes from General.Get,
    // an error message from General.Set and rows with the return value from General.SetWithDataSet; the
    // procedure's @RETURN_VALUE lands in the caller's ref/out long.
    public partial class DBHandler
    {
        // Set by the report screens; there is one connection per company (ConnectionLog), so it does not change where a call runs.
        public bool IsReportDB { get; set; }

        /// <summary>
        /// General.Get's out value is read into a local and then dropped, so every member built on
        /// this helper gives the caller the DataSet only. A member whose caller needs the
        /// procedure's return value has to go through SetWithDataSet instead, which adds a
        /// ReturnValue parameter to its signature.
        /// </summary>
        private DataSet Get(int CompanyIndex, ArrayList param, string SPName)
        {
            long ReturnValue;
            return new General().Get(CompanyIndex, param, SPName, out ReturnValue);
        }

        /// <summary>
        /// Hands the caller's variable straight to General as out, so members that take ReturnValue
        /// by ref or by out both see it replaced with whatever General.SetWithDataSet writes, and
        /// the DataSet comes back unexamined.
        /// </summary>
        private DataSet SetWithDataSet(int CompanyIndex, ArrayList param, string SPName, out long ReturnValue)
        {
            return new General().SetWithDataSet(CompanyIndex, param, SPName, out ReturnValue);
        }

        /// <summary>
        /// Neither the message nor the return value is checked here; members built on Set pass both
        /// back as they are, so any reaction to them is left to each caller.
        /// </summary>
        private string Set(int CompanyIndex, ArrayList param, string SPName, out long ReturnValue)
        {
            return new General().Set(CompanyIndex, param, SPName, out ReturnValue);
        }

        // The caller names the procedure.
        public DataSet GetData(int CompanyIndex, ArrayList param, string SPName)
            => Get(CompanyIndex, param, SPName);

        // The callers' lists start with their own T-SQL text (then the user and the language, which the text does not
        // use); it runs as it is, like IPactWebService.GetDataSet(DbName, Query).
        public DataSet GetDataSet(int CompanyIndex, ArrayList param)
            => new General().ReturnDataByQuery(Convert.ToString(param[0]), CompanyIndex);

        /// <summary>
        /// Same call as GetDataSet with the arguments in the other order. Only param[0] is read:
        /// Convert.ToString turns a null first item into an empty string rather than throwing,
        /// while an empty list throws ArgumentOutOfRangeException from the indexer before any query
        /// runs.
        /// </summary>
        public DataSet ExecuteQuery(ArrayList param, int CompanyIndex)
            => GetDataSet(CompanyIndex, param);

        // Runs the caller's T-SQL text; Result gets the number of rows affected. Errors reach the caller as exceptions.
        public void ExecuteScript(int CompanyIndex, string Query, ref string Result)
        {
            // Result is assigned only after General.ExecuteScript returns, so when that call
            // throws, the caller's string keeps its previous value; a count of 3 arrives as "3".
            Result = new General().ExecuteScript(Query, CompanyIndex).ToString();
        }

        // DBIndex is the database the call runs on (0 = the main PACT2C database). Type 4 runs the caller's own
        // T-SQL text; every other type reads the licence and access data through spADM_GetAccessRights.
        public DataSet GetAccessRights(int Type, int DBIndex, out long ReturnValue)
            => SetWithDataSet(DBIndex, new ArrayList { Type }, "spADM_GetAccessRights", out ReturnValue);

        public DataSet GetAccessRights(int Type, int DBIndex, string Param1, string Query, out long ReturnValue)
        {
            // Any Type but 4, say 1, goes to spADM_GetAccessRights with the three values Type,
            // Param1 and Query in that order; on this path Query is only a parameter value for the
            // procedure and is not run as text.
            if (Type != 4)
                return SetWithDataSet(DBIndex, new ArrayList { Type, Param1, Query }, "spADM_GetAccessRights", out ReturnValue);

            // ReturnValue is out and must be assigned on this path too. It is fixed at 0, not read
            // from the database, and Param1 is not used, so a type-4 caller gets 0 whatever its
            // query does.
            ReturnValue = 0;
            return new General().ReturnDataByQuery(Query, DBIndex);
        }

        /// <summary>
        /// This overload has no Type 4 branch: every Type, 4 included, goes to
        /// spADM_GetAccessRights with the six values in this order, unlike the overload above,
        /// which runs Query as text for Type 4.
        /// </summary>
        public DataSet GetAccessRights(int Type, int DBIndex, string Param1, string Param2, string Param3, string Param4, string Param5, out long ReturnValue)
            => SetWithDataSet(DBIndex, new ArrayList { Type, Param1, Param2, Param3, Param4, Param5 }, "spADM_GetAccessRights", out ReturnValue);

        #region Administration: users, login, lookups, currencies, settings (spADM_)

        /// <summary>
        /// Like most members below, this takes ReturnValue by ref but passes it on as out. The
        /// value the caller puts in is never read and is replaced once the call returns, so ref and
        /// out members behave alike. A ref caller only has to assign its variable beforehand, as C#
        /// requires.
        /// </summary>
        public DataSet BankStmtBalance(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spADM_BankStmtBalance", out ReturnValue);
        /// <summary>
        /// The message and ReturnValue come straight from General.Set; nothing here turns either of
        /// them into an exception.
        /// </summary>
        public string DeleteAttachment(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spADM_DeleteAttachment", out ReturnValue);
        public string DeleteLookup(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spADM_DeleteLookup", out ReturnValue);
        /// <summary>
        /// Read members like this one go through Get, so the caller receives the rows but never the
        /// procedure's return value.
        /// </summary>
        public DataSet GetAllListViewsDef(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetAllListViewsDef");
        /// <summary>
        /// Goes through Get like the plain reads, so whatever the procedure does to the data, the
        /// caller gets only the returned rows and no return value to check.
        /// </summary>
        public DataSet GetAndDeleteDistCosts(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetAndDeleteDistCosts");
        public DataSet GetAssign(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetAssign");
        public DataSet GetCCCCMap(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetCCCCMap");
        /// <summary>
        /// Unlike the reads around it, this goes through SetWithDataSet, so the caller gets the
        /// procedure's return value beside the rows; the same holds for every other ref member that
        /// returns a DataSet.
        /// </summary>
        public DataSet GetClientUserDetails(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spADM_GetClientUserDetails", out ReturnValue);
        public DataSet GetCodeData(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetCodeData");
        public DataSet GetConfigValues(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetConfigValues");
        public DataSet GetCurrencies(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetCurrencies");
        public DataSet GetDashBoardRoles(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetDashBoardRoles");
        public DataSet GetDefaultPDC(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetDefaultPDC");
        public DataSet GetDimensionMappingByFilter(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetDimensionMappingByFilter");
        public DataSet GetDimensionTabGridData(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetDimensionTabGridData");
        public DataSet GetDivisions(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetDivisions");
        public DataSet GetFavorites(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetFavorites");
        public DataSet GetImportDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetImportDetails");
        public DataSet GetLanguages(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetLanguages");
        public DataSet GetLocationRoles(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetLocationRoles");
        public DataSet GetLookupDataByType(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetLookupDataByType");
        public DataSet GetLookupTypes(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetLookupTypes");
        public DataSet GetPDCDocs(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetPDCDocs");
        public DataSet GetRegisters(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetRegisters");
        public DataSet GetRibbonView(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spADM_GetRibbonView");
        public DataSet GetUserDetails(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spADM_GetUserDetails", out ReturnValue);
        public DataSet POSLogin(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spADM_POSLogin", out ReturnValue);
        public DataSet ResetPassword(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spADM_ResetPassword", out ReturnValue);
        public string SaveDistCosts(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spADM_SaveDistCosts", out ReturnValue);
        public string SetAssign(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spADM_SetAssign", out ReturnValue);
        public string SetCurrencies(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spADM_SetCurrencies", out ReturnValue);
        /// <summary>
        /// Declared with out rather than ref, like SetDenominations and SetLookup, so callers need
        /// not assign their variable first; the call to Set is otherwise the same as for the ref
        /// members.
        /// </summary>
        public string SetDefaultCompany(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spADM_SetDefaultCompany", out ReturnValue);
        public string SetDefaultPDC(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spADM_SetDefaultPDC", out ReturnValue);
        public string SetDenominations(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spADM_SetDenominations", out ReturnValue);
        public string SetLookup(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spADM_SetLookup", out ReturnValue);
        /// <summary>
        /// A setter that returns rows: it runs through SetWithDataSet, so the caller gets both a
        /// DataSet and the return value, not the message string that the Set-based setters give.
        /// </summary>
        public DataSet SetUserFromContact(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spADM_SetUserFromContact", out ReturnValue);
        public DataSet StickNotes(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spADM_StickNotes", out ReturnValue);

        #endregion

        #region Common: cost centers, moves, budgets, screens (spCOM_)

        /// <summary>
        /// Procedure names are fixed strings, one per member. A procedure renamed in the database
        /// needs only its string changed here, while a change to its parameters needs every
        /// caller's list changed to the same order.
        /// </summary>
        public string ApproveCostCenter(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_ApproveCostCenter", out ReturnValue);
        public string CopyParentData(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_CopyParentData", out ReturnValue);
        public string CRMMoveCustomers(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_CRMMoveCustomers", out ReturnValue);
        public string DeleteCostCenter(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_DeleteCostCenter", out ReturnValue);
        public string DeleteEmp(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_DeleteEmp", out ReturnValue);
        public DataSet GetBudgetScreenDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetBudgetScreenDetails");
        public DataSet GetCostCenterColumnDefination(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetCostCenterColumnDefination");
        public DataSet GetCostCenterDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetCostCenterDetails");
        public DataSet GetCostCenterGridViewList(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetCostCenterGridViewList");
        public DataSet GetCostCenterListViewData(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetCostCenterListViewData");
        public DataSet GetCostCenterListViewDataByIDs(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetCostCenterListViewDataByIDs");
        public DataSet GetCostCenterLocalRefData(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetCostCenterLocalRefData");
        public DataSet GetCostCenterQuickViewSummary(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetCostCenterQuickViewSummary");
        public DataSet GetCostCenterScreenDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetCostCenterScreenDetails");
        public DataSet GetCostCenterSelectionBoxData(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetCostCenterSelectionBoxData");
        public DataSet GetCostCenterSummary(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCom_GetCostCenterSummary");
        public DataSet GetDenominationDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetDenominationDetails");
        public DataSet GetDocumentViewScreenDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetDocumentViewScreenDetails");
        public DataSet GetNextPreviousRecords(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetNextPreviousRecords");
        public DataSet GetProductPrices(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetProductPrices");
        public DataSet GetReferenceData(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetReferenceData");
        public DataSet GetSameLevelCostCenterNodes(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetSameLevelCostCenterNodes");
        public DataSet GetWorkFlowScreenDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCOM_GetWorkFlowScreenDetails");
        /// <summary>
        /// Each Move member runs only its own procedure and checks nothing. A list built for one
        /// member and passed to another, say MoveAccount's list to MoveAccounts, reaches the second
        /// procedure unchanged, and that procedure alone decides how to treat it.
        /// </summary>
        public string MoveAboveSelectedAccount(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveAboveSelectedAccount", out ReturnValue);
        public string MoveAboveSelectedNode(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveAboveSelectedNode", out ReturnValue);
        public string MoveAboveSelectedProduct(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveAboveSelectedProduct", out ReturnValue);
        public string MoveAccount(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveAccount", out ReturnValue);
        public string MoveAccounts(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveAccounts", out ReturnValue);
        public string MoveAfterCostCenter(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveAfterCostCenter", out ReturnValue);
        public string MoveAfterSelectedAccount(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveAfterSelectedAccount", out ReturnValue);
        public string MoveAfterSelectedProduct(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveAfterSelectedProduct", out ReturnValue);
        public string MoveAsset(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveAsset", out ReturnValue);
        public string MoveAssets(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveAssets", out ReturnValue);
        public string MoveCampaign(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveCampaign", out ReturnValue);
        public string MoveCase(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveCase", out ReturnValue);
        public string MoveCases(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveCases", out ReturnValue);
        public string MoveCostCenter(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveCostCenter", out ReturnValue);
        public string MoveCostCenters(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveCostCenters", out ReturnValue);
        public string MoveLead(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveLead", out ReturnValue);
        public string MoveLeads(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveLeads", out ReturnValue);
        public string MoveMultipleOpportunities(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveMultipleOpportunities", out ReturnValue);
        public string MoveMultipleTenants(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveMultipleTenants", out ReturnValue);
        public string MoveMultipleUnits(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveMultipleUnits", out ReturnValue);
        public string MoveOpportunity(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveOpportunity", out ReturnValue);
        public string MoveProduct(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveProduct", out ReturnValue);
        public string MoveProducts(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveProducts", out ReturnValue);
        public string MovesCustomer(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MovesCustomer", out ReturnValue);
        public string MoveTenant(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveTenant", out ReturnValue);
        public string MoveUnits(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_MoveUnits", out ReturnValue);
        public string SaveBudgetScreenDetails(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_SaveBudgetScreenDetails", out ReturnValue);
        public string SetAddressQuick(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCOM_SetAddressQuick", out ReturnValue);
        /// <summary>
        /// Takes ReturnValue as out and returns a DataSet from SetWithDataSet, so callers get the
        /// rows and the return value together without assigning the variable first.
        /// </summary>
        public DataSet SetCostCenterNodeFiles(int CompanyIndex, ArrayList param, out long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spCOM_SetCostCenterNodeFiles", out ReturnValue);
        /// <summary>
        /// Placed in this region but runs a spPRJ_ procedure; the regions only group members and do
        /// not limit which procedures a member may call.
        /// </summary>
        public string SettaskStatus(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spPRJ_SettaskStatus", out ReturnValue);

        #endregion
    }
}
