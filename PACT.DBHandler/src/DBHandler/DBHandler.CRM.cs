/*
 * Maps CRM work on leads, opportunities, customers, contacts, cases, campaigns and activities to
 * spCRM_ procedures through the shared Get, Set and SetWithDataSet helpers. Each method forwards
 * CompanyIndex and param unchanged, with a fixed name. Reads return a DataSet, and writes return a
 * string plus a long. All but one writer take ReturnValue by ref and pass it on as out: the caller
 * must assign the variable before the call, yet Set cannot read that value and must overwrite it
 * before returning normally.
 */
using System.Collections;
using System.Data;

namespace PACT.DBHandler
{
    public partial class DBHandler
    {
        // CRM: leads, opportunities, customers, cases, campaigns (spCRM_)
        public string ActivityAssign(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_ActivityAssign", out ReturnValue);
        /// <summary>
        /// As with every ref method here, the value the caller puts in ReturnValue is replaced;
        /// only the value Set assigns comes back.
        /// </summary>
        public string ApproveFeature(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_ApproveFeature", out ReturnValue);
        public string AssignFeature(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_AssignFeature", out ReturnValue);
        public string AssignMultipleFeature(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_AssignMultipleFeature", out ReturnValue);
        /// <summary>
        /// CloseLead is the only writer here with out instead of ref, so a caller may pass a
        /// variable it has not assigned.
        /// </summary>
        public string CloseLead(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_CloseLead", out ReturnValue);
        public string ConvertCustomer(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_ConvertCustomer", out ReturnValue);
        /// <summary>
        /// ConvertLead and ConvertLeadFromCampaign call two separate procedures with the same
        /// shape; which one runs depends only on the method called.
        /// </summary>
        public string ConvertLead(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_ConvertLead", out ReturnValue);
        public string ConvertLeadFromCampaign(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_ConvertLeadFromCampaign", out ReturnValue);
        public string ConvertOpportunity(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_ConvertOpportunity", out ReturnValue);
        public string DeleteActivity(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_DeleteActivity", out ReturnValue);
        public string DeleteCampaign(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_DeleteCampaign", out ReturnValue);
        public string DeleteCase(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_DeleteCase", out ReturnValue);
        public string DeleteContact(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_DeleteContact", out ReturnValue);
        public string DeleteLead(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_DeleteLead", out ReturnValue);
        public string DeleteOpportunity(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_DeleteOpportunity", out ReturnValue);
        /// <summary>
        /// This procedure string starts with SPCRM_ in capitals, as written; the other names in
        /// this class use spCRM_.
        /// </summary>
        public DataSet GetActivitiesCustomFields(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "SPCRM_GetActivitiesCustomFields");
        /// <summary>
        /// The procedure string is spelled like the method, spCRM_GetActvities. Renaming the method
        /// leaves the string as it is.
        /// </summary>
        public DataSet GetActvities(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetActvities");
        public DataSet GetAssignedList(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetAssignedList");
        public DataSet GetAttendiesList(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetAttendiesList");
        public DataSet GetCampaignDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetCampaignDetails");
        public DataSet GetCampaignProductDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetCampaignProductDetails");
        public DataSet GetCaseScreenDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetCaseScreenDetails");
        public DataSet GetContactDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetContactDetails");
        public DataSet GetContactSearchDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetContactSearchDetails");
        public DataSet GetContractDetailsAtCases(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetContractDetailsAtCases");
        public DataSet GetCRMContacts(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetCRMContacts");
        public DataSet GetCRMHistoryList(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetCRMHistoryList");
        public DataSet GetCustomerContracts(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetCustomerContracts");
        public DataSet GetCustomerInfo(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetCustomerInfo");
        public DataSet GetDocDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetDocDetails");
        public DataSet GetFeedbackDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetFeedbackDetails");
        /// <summary>
        /// GetLead and GetLeadScreenData read through different procedures, and neither has a
        /// ReturnValue.
        /// </summary>
        public DataSet GetLead(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetLead");
        public DataSet GetLeadScreenData(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetLeadScreenData");
        public DataSet GetOpportunity(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetOpportunity");
        public DataSet GetPermission(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetPermission");
        public DataSet GetPreferencesatCRM(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetPreferencesatCRM");
        public DataSet GetProductValueMapping(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetProductValueMapping");
        public DataSet GetSuppliersByCRMProduct(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_GetSuppliersByCRMProduct");
        /// <summary>
        /// QuickSaveCase and SaveCase call separate procedures with the same shape; so do
        /// SaveLeadQuick and SaveLead, and SetCustomerQuick and SaveCustomer.
        /// </summary>
        public string QuickSaveCase(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_QuickSaveCase", out ReturnValue);
        public string RemoveCustomer(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_RemoveCustomer", out ReturnValue);
        public string SaveActivity(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_SaveActivity", out ReturnValue);
        public string SaveCase(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_SaveCase", out ReturnValue);
        /// <summary>
        /// The procedure name differs from the method name here: SaveCustomer runs
        /// spCRM_SetCustomer.
        /// </summary>
        public string SaveCustomer(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_SetCustomer", out ReturnValue);
        public string SaveDContact(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_SaveDContact", out ReturnValue);
        public string SaveLead(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_SaveLead", out ReturnValue);
        public string SaveLeadQuick(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_SaveLeadQuick", out ReturnValue);
        public string SaveOpportunity(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_SaveOpportunity", out ReturnValue);
        /// <summary>
        /// A plain read: only a DataSet comes back, with no ReturnValue.
        /// </summary>
        public DataSet SearchCases(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spCRM_SearchCases");
        public string SetActivitiesAndSchedules(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_SetActivitiesAndSchedules", out ReturnValue);
        public string SetCampaign(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_SetCampaign", out ReturnValue);
        /// <summary>
        /// The only CRM method that goes through SetWithDataSet, so it returns rows and also
        /// overwrites the caller's ReturnValue.
        /// </summary>
        public DataSet SetComStatus(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spCRM_SetComStatus", out ReturnValue);
        public string SetCustomerQuick(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_SetCustomerQuick", out ReturnValue);
        public string SetEmailTemplatesForProduct(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_SetEmailTemplatesForProduct", out ReturnValue);
        /// <summary>
        /// SetInvite and SetInviteStatus run separate procedures; both replace the caller's
        /// ReturnValue.
        /// </summary>
        public string SetInvite(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_SetInvite", out ReturnValue);
        public string SetInviteStatus(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spCRM_SetInviteStatus", out ReturnValue);
    }
}
