using System;
using System.Collections;
using PACT.COMMON;
using MelnoTor._0.Common;

namespace PACT.MODEL
{
    /// <summary>
    /// The values that a master screen (account, product, cost center, unit, property, tenant,
    /// contract, employee) posts for one node. The typed fields come as the screens' field
    /// fragments, the same way MCommonController.SaveCostCenter and QuickAddBatch pass them.
    /// </summary>
    public abstract class MasterNode
    {
        public long ParentID { get; set; }
        public bool IsGroup { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string AliasName { get; set; }
        public int StatusID { get; set; }
        public string StaticFieldsQuery { get; set; }
        public string CustomFieldsQuery { get; set; }
        public string CustomCostCenterFieldsQuery { get; set; }
        public string ContactsXML { get; set; }
        public string AddressXML { get; set; }
        public string NotesXML { get; set; }
        public string AttachmentsXML { get; set; }
        public string GUID { get; set; }

        /// <summary>
        /// @NodeID, @ParentID, @IsGroup, @Code, @Name, @AliasName, @StatusID, the three field
        /// fragments, the four XMLs and @GUID; null strings go as "".
        /// </summary>
        protected ArrayList NodeParameters(long NodeID)
        {
            ArrayList param = new ArrayList();
            param.Add(NodeID);
            param.Add(ParentID);
            param.Add(IsGroup);
            param.Add(Code ?? "");
            param.Add(Name ?? "");
            param.Add(AliasName ?? "");
            param.Add(StatusID);
            param.Add(StaticFieldsQuery ?? "");
            param.Add(CustomFieldsQuery ?? "");
            param.Add(CustomCostCenterFieldsQuery ?? "");
            param.Add(ContactsXML ?? "");
            param.Add(AddressXML ?? "");
            param.Add(NotesXML ?? "");
            param.Add(AttachmentsXML ?? "");
            param.Add(string.IsNullOrEmpty(GUID) ? Guid.NewGuid().ToString() : GUID);
            return param;
        }

        /// <summary>
        /// Appends @CompanyGUID, @UserName, @UserID, @RoleID, @LangID and calls the procedure;
        /// returns its message, the procedure's return value (the saved node) in ReturnValue.
        /// </summary>
        internal static string SaveNode(ArrayList param, string SPName, out long ReturnValue)
        {
            param.Add(SessionManager.CompanyGUID);
            param.Add(SessionManager.UserName);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);
            return new General().Set(SessionManager.CompanyIndex, param, SPName, out ReturnValue);
        }
    }
}
