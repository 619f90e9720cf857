/*
 * Builds the positional value lists for spINV_SetProduct and spINV_SetProductQuick from the
 * product's properties and the session, then passes them to General().Set for the session's
 * company index. AddProduct sends the full record, filling every position the class has no
 * property for with "", 0 or false. SetProductQuick sends only the id, a static fields fragment
 * and the session identity. Both return the procedure's return value and hand its message back
 * through ResultCode. Null strings go as "", and an empty GUID is replaced by a new one, so each
 * method always posts the same count of values.
 */
using System;
using System.Collections;
using PACT.COMMON;
using MelnoTor._0.Common;

namespace PACT.MODEL
{
    /// <summary>
    /// A product (cost center 3) as the product screens post it; the field names are the product
    /// columns that the mobile import (MCommonController.SetCostCenterData) sends to spINV_SetProduct.
    /// Address1..3 and IsGroup are also the three values and the flag of the substitute-group and
    /// unit-of-measure screens (InventoryController.SetSubstituteGroups / AddUOM).
    /// </summary>
    public class Product
    {
        public long ProductID { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string AliasName { get; set; }
        public int ProductTypeID { get; set; }
        public int StatusID { get; set; }
        public int UOMID { get; set; }
        public string BarcodeID { get; set; }
        public string Description { get; set; }
        public long ProductGroup { get; set; }
        public bool IsGroup { get; set; }
        public string CustomFieldsQuery { get; set; }
        public string NumericFieldsQuery { get; set; }
        public string AddressXML { get; set; }
        public string ContactsXML { get; set; }
        public string NotesXML { get; set; }
        public string AttachmentsXML { get; set; }
        public string AssignmentXML { get; set; }
        public string BaseUnitXML { get; set; }
        public string UnitsXML { get; set; }
        public string StaticFieldsQuery { get; set; }
        public string QuickStaticFieldsQuery { get; set; }
        public string GUID { get; set; }
        /// <summary>
        /// Sent as a separate value right after the GUID, apart from AttachmentsXML, which goes
        /// with the address, contact and notes XMLs.
        /// </summary>
        public string AttachmetsXML { get; set; }
        /// <summary>
        /// Address1..3 are not among the values either method below sends.
        /// </summary>
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }

        /// <summary>
        /// Saves the product through spINV_SetProduct in the parameter order of MCommonController.SetCostCenterData;
        /// returns the ProductID, ResultCode is the procedure's message.
        /// </summary>
        public long AddProduct(out string ResultCode)
        {
            // The values carry no names, so their order is the procedure's parameter order; adding
            // or removing one Add shifts every later value onto the wrong parameter.
            ArrayList param = new ArrayList();
            param.Add(ProductID);
            param.Add(ProductCode);
            param.Add(ProductName);
            // An empty alias falls back to the product name: name "Bolt" with alias "" sends
            // "Bolt" in both positions.
            param.Add(string.IsNullOrEmpty(AliasName) ? ProductName : AliasName);
            param.Add(ProductTypeID);
            param.Add(StatusID);
            param.Add(UOMID);
            param.Add(BarcodeID ?? "");
            param.Add(Description ?? "");
            param.Add(ProductGroup);
            param.Add(IsGroup);
            param.Add(CustomFieldsQuery ?? "");
            param.Add(NumericFieldsQuery ?? "");
            param.Add(AddressXML ?? "");
            param.Add(ContactsXML ?? "");
            param.Add(NotesXML ?? "");
            param.Add(AttachmentsXML ?? "");
            // These blanks, zeros and false values fill the positions the class has no property
            // for.
            param.Add("");
            param.Add("");
            param.Add("");
            param.Add("");
            param.Add("");
            param.Add("");
            param.Add(0);
            param.Add("");
            param.Add("");
            param.Add("");
            param.Add(false);
            param.Add("");
            param.Add(AssignmentXML ?? "");
            param.Add("");
            param.Add(BaseUnitXML ?? "");
            param.Add(UnitsXML ?? "");
            param.Add("");
            param.Add(0);
            param.Add(false);
            param.Add(StaticFieldsQuery ?? "");
            param.Add("");
            param.Add("");
            param.Add("");
            param.Add(false);
            param.Add(SessionManager.CompanyGUID);
            // A null or empty GUID gets a fresh value on each call, so two calls without a GUID
            // send different ones.
            param.Add(string.IsNullOrEmpty(GUID) ? Guid.NewGuid().ToString() : GUID);
            param.Add(AttachmetsXML ?? "");
            param.Add(SessionManager.UserName);
            param.Add(0);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.UserID);
            param.Add(1);

            long ReturnValue;
            ResultCode = new General().Set(SessionManager.CompanyIndex, param, "spINV_SetProduct", out ReturnValue);
            return ReturnValue;
        }

        /// <summary>
        /// Sends the QuickStaticFieldsQuery argument, not the property of the same name, together
        /// with ProductID and the session identity (user name, user, role, language). It returns
        /// the procedure's return value, and the message goes to ResultCode.
        /// </summary>
        public long SetProductQuick(string QuickStaticFieldsQuery, out string ResultCode)
        {
            ArrayList param = new ArrayList();
            param.Add(ProductID);
            param.Add(QuickStaticFieldsQuery ?? "");
            param.Add(SessionManager.CompanyGUID);
            param.Add(string.IsNullOrEmpty(GUID) ? Guid.NewGuid().ToString() : GUID);
            param.Add(SessionManager.UserName);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);

            long ReturnValue;
            ResultCode = new General().Set(SessionManager.CompanyIndex, param, "spINV_SetProductQuick", out ReturnValue);
            return ReturnValue;
        }
    }
}
