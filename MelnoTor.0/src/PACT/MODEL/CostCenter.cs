/*
 * Holds one cost center node and turns it into positional lists for the dimension procedures.
 * Reads go through DBHandler or General().Get and carry the session user, role and language.
 * SaveCostCenter sends the full node to spCOM_SetCostCenter via General().Set, while
 * SaveCostCenterQuick sends a short list through MasterNode.SaveNode. Both saves return the
 * procedure's value, pass its message out, and invent a GUID when none is set.
 */
using System;
using System.Collections;
using System.Data;
using PACT.COMMON;
using MelnoTor._0.Common;

namespace PACT.MODEL
{
    /// <summary>
    /// A node of a cost center (dimension) as the dimension screens post it. Not the request class
    /// MCommonController.CostCenter.
    /// </summary>
    public class CostCenter
    {
        public long CostCenterID { get; set; }
        public long NodeID { get; set; }
        public long SelectedNode { get; set; }
        public bool IsGroup { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string AliasName { get; set; }
        public long PurchaseAccount { get; set; }
        public long SalesAccount { get; set; }
        public double CreditLimit { get; set; }
        public int CreditDays { get; set; }
        public double DebitLimit { get; set; }
        public int DebitDays { get; set; }
        public int StatusID { get; set; }
        public string CustomFieldsQuery { get; set; }
        public string CustomCostCenterFieldsQuery { get; set; }
        public string StaticFieldsQuery { get; set; }
        public string AttachmentsXML { get; set; }
        public string NotesXML { get; set; }
        public string ContactsXML { get; set; }
        public string AddressXML { get; set; }
        public string GUID { get; set; }

        /// <summary>
        /// The node's details, with the parameters of MCommonController.GetCostCenterDetails.
        /// </summary>
        public DataSet GetCostCenterDetails(int CallType)
        {
            ArrayList param = new ArrayList();
            param.Add(CostCenterID);
            param.Add(NodeID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);
            // CallType and SelectedNode follow the session values, so the procedure gets seven
            // entries in this order.
            param.Add(CallType);
            param.Add(SelectedNode);
            return new PACT.DBHandler.DBHandler().GetCostCenterDetails(SessionManager.CompanyIndex, param);
        }

        /// <summary>
        /// The method is static, so it uses its two arguments rather than any instance properties.
        /// </summary>
        public static DataSet GetCopyNodeDetails(long CostCenterID, long ParentID)
        {
            ArrayList param = new ArrayList();
            param.Add(CostCenterID);
            param.Add(ParentID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);

            long ReturnValue;
            return new General().Get(SessionManager.CompanyIndex, param, "spCOM_GetCopyNodeDetails", out ReturnValue);
        }

        /// <summary>
        /// Saves the node through spCOM_SetCostCenter in the parameter order of
        /// MCommonController.SaveCostCenter; returns the NodeID, Message is the procedure's message.
        /// </summary>
        public long SaveCostCenter(out string Message)
        {
            ArrayList param = new ArrayList();
            param.Add(NodeID);
            param.Add(SelectedNode);
            param.Add(IsGroup);
            // Null texts are sent as empty strings, so none of these slots is left as a null
            // entry.
            param.Add(Code ?? "");
            param.Add(Name ?? "");
            param.Add(AliasName ?? "");
            param.Add(PurchaseAccount);
            param.Add(SalesAccount);
            param.Add(CreditLimit);
            param.Add(CreditDays);
            param.Add(DebitLimit);
            param.Add(DebitDays);
            param.Add(StatusID);
            param.Add(CustomFieldsQuery ?? "");
            param.Add(CustomCostCenterFieldsQuery ?? "");
            param.Add("");
            param.Add("");
            param.Add(AttachmentsXML ?? "");
            param.Add(NotesXML ?? "");
            param.Add(ContactsXML ?? "");
            // A null or empty AddressXML becomes an empty <XML></XML> root instead of "", unlike
            // the other XML texts.
            param.Add(string.IsNullOrEmpty(AddressXML) ? "<XML></XML>" : AddressXML);
            // CostCenterID comes late in this list, after the XML values, whereas the quick save
            // puts it first. The two orders are not interchangeable.
            param.Add(CostCenterID);
            param.Add(SessionManager.CompanyGUID);
            // A missing GUID gets a fresh Guid.NewGuid() value on each call, and the GUID property
            // itself is not updated. Two saves of an object without a GUID therefore send two
            // different values.
            param.Add(string.IsNullOrEmpty(GUID) ? Guid.NewGuid().ToString() : GUID);
            param.Add(SessionManager.UserName);
            // From here on, the list mixes session values with fixed literals that fill the
            // procedure's remaining positions, so keep their order when editing.
            param.Add(0);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);
            param.Add("");
            param.Add(0);
            param.Add(0);
            param.Add("");
            param.Add("");
            param.Add("");
            param.Add("");
            param.Add(false);

            long ReturnValue;
            // Both Message and the returned value come from this one call.
            Message = new General().Set(SessionManager.CompanyIndex, param, "spCOM_SetCostCenter", out ReturnValue);
            return ReturnValue;
        }

        public long SaveCostCenterQuick(out string Message)
        {
            ArrayList param = new ArrayList();
            // The quick save starts with CostCenterID and sends StaticFieldsQuery, which the full
            // save does not.
            param.Add(CostCenterID);
            param.Add(NodeID);
            param.Add(SelectedNode);
            param.Add(IsGroup);
            param.Add(Code ?? "");
            param.Add(Name ?? "");
            param.Add(StaticFieldsQuery ?? "");
            param.Add(CustomFieldsQuery ?? "");
            param.Add(CustomCostCenterFieldsQuery ?? "");
            // The same GUID rule applies as in the full save: a fresh value on each call when none
            // is set.
            param.Add(string.IsNullOrEmpty(GUID) ? Guid.NewGuid().ToString() : GUID);

            long ReturnValue;
            Message = MasterNode.SaveNode(param, "spCOM_SaveCostCenterQuick", out ReturnValue);
            return ReturnValue;
        }
    }
}
