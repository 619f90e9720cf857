/*
 * Builds T-SQL text for cost-center selection checks, linked-document chains and bin quantity
 * lookups, and exposes Web API actions that pass request values to DBHandler, Administration or
 * NotificationHandler and wrap the results as HTTP responses. The private builders make queries by
 * joining values into strings, and ID lists go through SafeIDs first, which keeps only digits,
 * commas and hyphens. Many actions write UserID, RoleID and LanguageID into SessionManager before
 * calling the data layer, which reads SessionManager.CompanyIndex. UploadAttachments depends on
 * order: it sets session values, then fills SessionManager.Preferences, and only then picks the
 * upload folder from those preferences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using MelnoTor._0.Auth;
using Newtonsoft.Json;
using System.Configuration;

namespace MelnoTor._0.Controllers
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// Strips every character except digits, commas and hyphens, so "12, 34;x" becomes "12,34".
        /// Callers use the result as a comma list inside IN (...) clauses.
        /// </summary>
        private static string SafeIDs(string ids)
        {
            // Null and empty input come back unchanged, so a null stays null rather than becoming
            // an empty string.
            if (string.IsNullOrEmpty(ids))
                return ids;
            StringBuilder sb = new StringBuilder();
            foreach (char c in ids)
            {
                if ((c >= '0' && c <= '9') || c == ',' || c == '-')
                    sb.Append(c);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns a T-SQL batch that yields 1 when a matching node exists and 0 otherwise. Items 0
        /// to 3 of the comma list p1 are parsed as integers, and items 4 and 5 are compared as
        /// text. Example: "50005,50002,7,12,1,1" gives a join on COM_CCCCData for cost center 50005
        /// with the condition (ccnid2=7 OR ccnid2=1) and a.NODEID=12.
        /// </summary>
        private string IsValidSelection(string p1, string p2, string p3)
        {
            string[] Arr = p1.Split(',');
            // Convert.ToInt32 throws a FormatException on a non-numeric item. The list needs four
            // items, and six when CC1 is above 50000, or indexing throws.
            int CC1 = Convert.ToInt32(Arr[0]);
            int CC2 = Convert.ToInt32(Arr[1]);
            int pNodeID1 = Convert.ToInt32(Arr[2]);
            int pNodeID2 = Convert.ToInt32(Arr[3]);

            // The query is left open after "if exists(" and is closed by the text appended at the
            // end, so every branch must add only joins and conditions.
            string SelectQUery = " if exists( select a.NODEID from " + GetTableName(CC1) + "  a ";
            // When CC1 is 50000 or less, no join or where clause is added, so the check only asks
            // whether the table has any row at all.
            if (CC1 > 50000)
            {
                // CC to CC
                if (Arr[4] == "1")
                {
                    SelectQUery = SelectQUery + "JOIN COM_CCCCData CC with(nolock) ON CC.COSTCENTERID=" + CC1 + " AND CC.NODEID=a.NODEID ";
                    // The column name is derived from CC2. For example, CC2=50002 gives column
                    // ccnid2.
                    SelectQUery = SelectQUery + " where (ccnid" + (CC2 - 50000) + "=" + pNodeID1;
                    if (Arr[5] == "1")
                    {
                        // When Arr[5] is "1", a row whose column holds 1 also matches, beside
                        // pNodeID1.
                        SelectQUery = SelectQUery + " OR ccnid" + (CC2 - 50000) + "=1 ";
                    }
                    SelectQUery = SelectQUery + ") and a.NODEID=" + pNodeID2;
                }
                else
                {
                    // Mapping
                    if (Arr[5] == "5")
                    {
                        // The lft/rgt range join matches a against CMJ when a's lft falls inside
                        // CMJ's lft..rgt span, which covers CMJ itself and the nodes nested under
                        // it.
                        SelectQUery = SelectQUery + "  JOIN " + GetTableName(CC1) + " CMJ ON a.lft between  CMJ.lft and CMJ.rgt ";
                        // In this case CC1 is the child side of the map, and CC2 with ParentNodeID
                        // pNodeID1 is the parent side.
                        SelectQUery = SelectQUery + "JOIN COM_CostCenterCostCenterMap CM on CM.CostCenterID=" + CC1 + " and CM.ParentCostCenterID=" + CC2 + " and CM.ParentNodeID=" + pNodeID1 + " and CMJ.NodeID=CM.NodeID ";
                    }
                    else
                    {
                        // Here the map roles are swapped: CC2 is the child with NodeID pNodeID1,
                        // CC1 is the parent, and CMJ binds to ParentNodeID.
                        SelectQUery = SelectQUery + "  JOIN " + GetTableName(CC1) + " CMJ ON a.lft between  CMJ.lft and CMJ.rgt ";
                        SelectQUery = SelectQUery + "JOIN COM_CostCenterCostCenterMap CM on CM.CostCenterID=" + CC2 + " and CM.ParentCostCenterID=" + CC1 + " and CM.NodeID=" + pNodeID1 + " and CMJ.NodeID=CM.ParentNodeID ";
                    }
                    SelectQUery = SelectQUery + " where  a.NODEID=" + pNodeID2;
                }
            }
            // Closes the exists subquery opened on the first line and chooses 1 or 0, so the
            // caller reads a single scalar.
            SelectQUery = SelectQUery + ") select 1 else select 0";
            return SelectQUery;
        }
        /// <summary>
        /// Builds a batch of up to three SELECTs in a fixed order. Null arguments are treated as
        /// empty. The first two result sets are always produced, so their table positions stay
        /// stable. The third appears only when AllIDs is non-empty.
        /// </summary>
        private string GetLinkedDocuments(string AllIDs, string DocIDs, string LinkedIDs)
        {
            if (AllIDs == null)
                AllIDs = string.Empty;
            if (DocIDs == null)
                DocIDs = string.Empty;
            if (LinkedIDs == null)
                LinkedIDs = string.Empty;

            StringBuilder SQL = new StringBuilder();
            //Result-1 table - LinkedIDs DocPrefix,DocNumber
            //Result-2 table - ThisIDs DocPrefix,DocNumber
            //Result-3 table - Remaining DocumentPrefix,DocNumber,LinkedDocPrefix,LinkedDocnumber
            if (LinkedIDs.Length > 0)
            {
                // Returns the header fields of the documents that own the given detail rows. The
                // grouping collapses several lines of one voucher into a single row.
                SQL.Append(
                    "SELECT DocPrefix,DocNumber,D.CostCenterID,VoucherNo,T.DocumentName FROM INV_DocDetails D with(nolock) INNER JOIN ADM_DocumentTypes T with(nolock) ON D.CostCenterID=T.CostCenterID\r\n                            WHERE InvDocDetailsID IN (" + SafeIDs(LinkedIDs) + ") GROUP BY VoucherNo,DocPrefix,DocNumber,D.CostCenterID,T.DocumentName");
            }
            else
            {
                // The 1<>1 condition is never true, so this returns the same columns with zero
                // rows. The next SELECT therefore still lands as the second result table.
                SQL.Append("SELECT DocPrefix,DocNumber,D.CostCenterID,VoucherNo,'' DocumentName FROM INV_DocDetails D with(nolock) WHERE 1<>1");
            }
            if (DocIDs.Length > 0)
            {
                // Returns the documents whose lines point back to any of DocIDs through
                // LinkedInvDocDetailsID.
                SQL.Append(
                    " SELECT DocPrefix,DocNumber,D.CostCenterID,VoucherNo,T.DocumentName FROM INV_DocDetails D with(nolock) INNER JOIN ADM_DocumentTypes T with(nolock) ON D.CostCenterID=T.CostCenterID\r\n                            WHERE LinkedInvDocDetailsID IN (" + SafeIDs(DocIDs) + ") GROUP BY VoucherNo,DocPrefix,DocNumber,D.CostCenterID,T.DocumentName");
            }
            else
            {
                SQL.Append(" SELECT DocPrefix,DocNumber,D.CostCenterID,VoucherNo,'' DocumentName FROM INV_DocDetails D with(nolock) WHERE 1<>1");
            }
            if (AllIDs.Length > 0)
            {
                // Walks the link chain in SQL. It splits AllIDs into @tab, then repeatedly finds
                // detail rows linked to the current list and adds them to @tab. It rebuilds a
                // comma list from @tabids and stops when a pass finds nothing. Example: AllIDs
                // "10", row 20 links to 10 and row 30 links to 20; @tab then holds 10, 20 and 30,
                // and the final select pairs 10 with 20 and 20 with 30 as FROM/TO rows.
                SQL.Append(" \r\n    declare @tab table(DetID bigint) \r\n\tdeclare @tabids table(id bigint identity(1,1),DetID bigint) \r\n \r\n\tdeclare @DocDetailsID nvarchar(max) ,@sql nvarchar(max) ,@i int,@cnt int,@ID bigint\r\n\t\t\t\t\t\t\r\n\tset @DocDetailsID='" +
                           SafeIDs(AllIDs) + "'\r\n\r\n    insert into @tab(DetID)\r\n\texec SPSplitString @DocDetailsID,','\r\n\r\n\tset @sql='SELECT InvDocDetailsID FROM INV_DocDetails with(nolock)        \r\n\t\tWHERE LinkedInvDocDetailsID in('+@DocDetailsID+')'\r\n\r\n\tinsert into @tabids\r\n\texec(@sql)\r\n\r\n\twhile(exists (select DetID from @tabids))\r\n\tbegin       \t       \r\n\t\tinsert into @tab(DetID)\r\n\t\tselect DetID from @tabids\t\r\n\t\t\t\t\t\t\t\r\n\t\tset @DocDetailsID=''\r\n\t\tselect @i=min(id),@cnt=max(id) from @tabids\r\n\t\tset @i=@i-1\r\n\t\twhile(@i<@cnt)\r\n\t\tbegin\r\n\t\t\tset @i=@i+1\r\n\t\t\tselect @ID=DetID from @tabids where id=@i\r\n\t\t\tset @DocDetailsID=@DocDetailsID+convert(nvarchar,@ID)\r\n\t\t\tif(@i<>@cnt)\r\n\t\t\t\tset @DocDetailsID=@DocDetailsID+','\r\n\t\tend\r\n\t\tdelete from @tabids\r\n\t\t\t\t\t\t\t\r\n\t\tset @sql='SELECT InvDocDetailsID FROM INV_DocDetails with(nolock)         \r\n\t\tWHERE LinkedInvDocDetailsID in('+@DocDetailsID+')'\r\n\t\tinsert into @tabids\r\n\t\texec(@sql)\r\n\tend    \r\n\t\t\t\t\t\t\r\n\tSELECT distinct D.DocPrefix FROM_DocPrefix,D.DocNumber FROM_DocNumber,D.CostCenterID FROM_CostCenterID,D.VoucherNo FROM_VOUCHER,T.DocumentName FROM_DocumentName,\r\n            II.DocPrefix TO_DocPrefix,II.DocNumber TO_DocNumber,II.CostCenterID TO_CostCenterID,II.VoucherNo TO_VOUCHER,TT.DocumentName TO_DocumentName \r\n            FROM INV_DocDetails D with(nolock) \r\n            INNER JOIN ADM_DocumentTypes T with(nolock) ON D.CostCenterID=T.CostCenterID\r\n\t\t\tINNER join inv_docdetails II with(nolock) on II.LinkedInvDocDetailsID=D.InvDocDetailsID\r\n\t\t\tINNER JOIN ADM_DocumentTypes TT with(nolock) ON II.CostCenterID=TT.CostCenterID\r\n\t\t\tWHERE D.InvDocDetailsID IN (SELECT DETID FROM @tab) ");
            }
            return SQL.ToString();
        }
        /// <summary>
        /// p1 is a JSON array of at least ten items. Items 0 to 5 are passed through SafeIDs, and
        /// items 6 to 9 are preference flags kept as text. The flags select one of three query
        /// shapes: copy from the bill of entry, per-line remaining quantity, or a per-bin net
        /// total.
        /// </summary>
        private string GetInvBinDetailsQuery(string p1)
        {
            ArrayList objArrayList = JsonConvert.DeserializeObject<ArrayList>(p1);
            string SQL = "";
            string InvDocDetailsID = SafeIDs(objArrayList[0].ToString());
            string InvDocDetailsIDs = SafeIDs(objArrayList[1].ToString());
            string LinkedInvoiceID = SafeIDs(objArrayList[2].ToString());
            string ProductID = SafeIDs(objArrayList[3].ToString());
            string excludeVouchers = SafeIDs(objArrayList[4].ToString());
            // Holds the cost-center list whose cancelled documents are counted as releases of held
            // quantity in the hold subquery.
            Dictionary<string, string> Statuses = new Dictionary<string, string>
            {
                { "HoldResCancelledDocs", SafeIDs(objArrayList [5].ToString()) }
            };
            Dictionary<string, string> Prefs = new Dictionary<string, string>();
            Prefs.Add("CopyBinsFromBoe", objArrayList[6].ToString());
            Prefs.Add("BinsDimension", objArrayList[7].ToString());
            Prefs.Add("ConsolidatedBins", objArrayList[8].ToString());
            Prefs.Add("ExcludeHoldBins", objArrayList[9].ToString());

            // Length > 1 requires at least two characters, so a one-character ID such as "5" does
            // not take this branch. The flag comparison is case-sensitive against "True".
            if (InvDocDetailsID.Length > 1 && Prefs.ContainsKey("CopyBinsFromBoe") && Prefs["CopyBinsFromBoe"] == "True")
            {
                // Copies bins from the lines of the same documents as InvDocDetailsID whose
                // extra-details RefID equals LinkedInvoiceID. NName is the bin code with hyphens
                // removed when the result is numeric, and 0 otherwise, so "01-23" sorts as 0123.
                SQL =
                    @"
            select a.refInvDocDetailsID InvDocDetailsID,a.BinID,a.Quantity,case when isnumeric(replace(bin.Code,'-',''))=1 then replace(bin.Code,'-','') else cast(0 as bigint) end as NName from INV_BinDetails a  WITH(NOLOCK)
            join inv_docdetails d WITh(nolocK) on a.InvDocDetailsID=d.InvDocDetailsID
            join inv_docextradetails e WITh(nolocK) on a.InvDocDetailsID=e.InvDocDetailsID
            join " + GetTableName(Convert.ToInt32(Prefs["BinsDimension"])) +
                    @" bin WITh(nolocK) on bin.NodeID=a.BinID
            where d.docid in (select docid from  inv_docdetails  WITh(nolocK) 
           where InvDocDetailsID in(" + InvDocDetailsID + @")) and e.RefID=" + LinkedInvoiceID + @" Order by NName ";
            }
            else if (Prefs.ContainsKey("ConsolidatedBins") && Prefs["ConsolidatedBins"].ToLower() == "false")
            {
                // Runs when ConsolidatedBins is "false" in any letter case. For each line and bin
                // of LinkedInvoiceID, the remaining quantity is the original minus what later
                // non-ignored bin rows already reference. For example, 100 minus rows of 30 and 20
                // leaves 50.
                SQL =
                    " select a.InvDocDetailsID,a.BinID,a.Quantity-isnull(SUM(b.Quantity),0)";
                if (Prefs.ContainsKey("ExcludeHoldBins") && Prefs["ExcludeHoldBins"].ToString() == "True")
                {
                    // This subtraction must sit directly before the "Quantity" alias added next,
                    // so the held amount is part of the same column expression.
                    SQL += " -isnull(sum(holdJoin.Qty),0)";
                }
                SQL = SQL + @"Quantity ,case when isnumeric(replace(bin.Code,'-',''))=1 then replace(bin.Code,'-','') else cast(0 as bigint) end as NName
                        from INV_BinDetails a  WITH(NOLOCK)
                        join " + GetTableName(Convert.ToInt32(Prefs["BinsDimension"])) + @" bin WITh(nolocK) on bin.NodeID=a.BinID
                        left join INV_BinDetails b WITh(nolocK) on a.InvDocDetailsID=b.RefInvDocDetailsID and b.IsQtyIgnored=0 and a.BinID=b.BinID and b.BOE=" +
                        LinkedInvoiceID;
                if (Prefs.ContainsKey("ExcludeHoldBins") && Prefs["ExcludeHoldBins"].ToString() == "True")
                {
                    // holdJoin works out, per bin and referenced line, the hold still open: hold
                    // minus release, with the release capped at the hold. A hold of 40 with 55
                    // released counts as 40 released and leaves 0. A hold of 40 with 15 released
                    // leaves 25.
                    SQL += @"  left join (select BinID,RefInvDocDetailsID,isnull(sum(HoldQuantity-rel),0) Qty from (select BinID,RefInvDocDetailsID,HoldQuantity,case when release>HoldQuantity then HoldQuantity else release end rel from
                             (SELECT bn.BinID,bn.Quantity HoldQuantity,bn.RefInvDocDetailsID,isnull(sum(lbn.Quantity),0) release  
                             FROM INV_DocDetails D WITH(NOLOCK) 
                             INNER JOIN COM_DocCCData DCC WITH(NOLOCK) ON DCC.InvDocDetailsID=D.InvDocDetailsID
                             LEFT JOIN INV_BinDetails bn with(nolock) ON bn.InvDocDetailsID=D.InvDocDetailsID
                             left join INV_DocDetails l WITH(NOLOCK) on d.InvDocDetailsID=l.LinkedInvDocDetailsID and  ";
                    // if cancelled docs are included in release
                    if (Statuses.ContainsKey("HoldResCancelledDocs") && Statuses["HoldResCancelledDocs"] != "")
                    {
                        // Linked documents in the listed cost centers count as releases even when
                        // their quantity is ignored.
                        SQL = SQL + "(l.isqtyignored=0 or l.costcenterid in (" + Statuses["HoldResCancelledDocs"] +
                              "))";
                    }
                    else
                    {
                        SQL += " l.isqtyignored=0 ";
                    }
                    SQL = SQL + @" left JOIN INV_BinDetails lbn with(nolock) ON lbn.InvDocDetailsID=l.InvDocDetailsID and bn.BinID=lbn.BinID
                            WHERE d.ProductID=" + ProductID + @" and ((D.HoldQuantity is not null and D.HoldQuantity>0) or (D.ReserveQuantity is not null and D.ReserveQuantity>0))  AND D.IsQtyIgnored=1 and D.StatusID=369 and D.DocumentType in (7,9,11,12,24) and D.VoucherType=-1  ";
                    // The gate tests InvDocDetailsID, but the excluded documents are those
                    // containing any line in InvDocDetailsIDs.
                    if (InvDocDetailsID.Length > 1)
                    {
                        SQL = SQL + " and d.docid not in (select DOCID from INV_DocDetails temp WITH(NOLOCK) where InvDocDetailsID in(" + InvDocDetailsIDs + ")) ";
                    }
                    if (excludeVouchers.Length > 1)
                    {
                        // The last character is dropped, which expects a trailing separator;
                        // "11,12," becomes "11,12". The Length > 1 check keeps the result
                        // non-empty.
                        SQL = SQL + " and d.InvDocDetailsID not in (" + excludeVouchers.Substring(0, excludeVouchers.Length - 1) + ") ";
                    }
                    SQL = SQL + @" group by bn.BinID,D.InvDocDetailsID,bn.Quantity,bn.RefInvDocDetailsID) as t)as temp 
                            group by BinID,RefInvDocDetailsID) as holdJoin on holdJoin.RefInvDocDetailsID=" + LinkedInvoiceID + " and a.BinID=holdJoin.BinID  ";
                }
                // The base rows are limited to LinkedInvoiceID with VoucherType 1 and not
                // quantity-ignored. bin.Code is in the group by because NName is computed from it.
                SQL = SQL + @" where a.BOE=" + LinkedInvoiceID + @" and a.IsQtyIgnored=0 and a.VoucherType=1
                        group by a.InvDocDetailsID,a.BinID,a.Quantity,bin.Code  Order by NName";
            }
            else
            {
                // Issue(1) and receipt(-1)
                SQL = " select a.BinID,isnull(SUM(a.Quantity*a.VoucherType),0) ";
                // Consolidated branch: each bin's net is the signed sum of Quantity times
                // VoucherType, so +100 and -30 give 70. Here the held amount is a correlated
                // subquery tied to a.BinID rather than a join, and it has no cancelled-document
                // clause.
                if (Prefs.ContainsKey("ExcludeHoldBins") && Prefs["ExcludeHoldBins"].ToString() == "True")
                {
                    SQL = SQL + @"- isnull((select isnull(sum(HoldQuantity-rel),0) from (select HoldQuantity,case when release>HoldQuantity then HoldQuantity else release end rel from
                             (SELECT bn.Quantity HoldQuantity,isnull(sum(lbn.Quantity),0) release  
                             FROM INV_DocDetails D WITH(NOLOCK) 
                             INNER JOIN COM_DocCCData DCC WITH(NOLOCK) ON DCC.InvDocDetailsID=D.InvDocDetailsID
                             JOIN INV_BinDetails bn with(nolock) ON bn.InvDocDetailsID=D.InvDocDetailsID
                             left join INV_DocDetails l WITH(NOLOCK) on d.InvDocDetailsID=l.LinkedInvDocDetailsID 					 
                             left JOIN INV_BinDetails lbn with(nolock) ON lbn.InvDocDetailsID=l.InvDocDetailsID
                             WHERE bn.BinID=a.BinID and D.ProductID=" + ProductID + @" and ((D.HoldQuantity is not null and D.HoldQuantity>0) or (D.ReserveQuantity is not null and D.ReserveQuantity>0))  AND D.IsQtyIgnored=1 and D.StatusID=369 and D.DocumentType in (7,9,11,12,24) and D.VoucherType=-1  ";
                    if (InvDocDetailsID.Length > 1)
                    {
                        SQL = SQL + " and d.docid not in (select DOCID from INV_DocDetails temp WITH(NOLOCK) where InvDocDetailsID in(" + InvDocDetailsIDs + ")) ";
                    }
                    if (excludeVouchers.Length > 1)
                    {
                        SQL = SQL + " and d.InvDocDetailsID not in (" + excludeVouchers.Substring(0, excludeVouchers.Length - 1) + ") ";
                    }
                    // Closes the nested derived tables and wraps them in isnull(...,0), so a bin
                    // with no open holds subtracts zero.
                    SQL = SQL + " group by D.InvDocDetailsID,bn.Quantity) as t)as temp ),0)";
                }
                // This shape has no ORDER BY, so the bin order is whatever the server returns.
                SQL = SQL + @" Quantity from INV_BinDetails a  WITH(NOLOCK)
                where a.BOE=" + LinkedInvoiceID + @" and a.IsQtyIgnored=0 group by a.BinID";
            }
            return SQL;
        }
        /// <summary>
        /// Stores the caller's user, role and language in SessionManager, then asks Administration
        /// for the next code of the cost center on the given screen.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAutoSequence(int UserID, int RoleID, int LanguageID, int CostCenter,
            string Code, string ScreenID)
        {
            try
            {
                Logger.InfoLog("Common controller:: Inside GetAutoSequence");
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;
                string sequence;
                // sequence is both the out argument and the assignment target. The assignment runs
                // after the call returns, so the returned value is what gets sent.
                sequence = Administration.GetAutoSequence(CostCenter, out sequence, ScreenID,
                    SessionManager.CompanyIndex.ToString());
                Logger.InfoLog("Common controller:: Success: GetAutoSequence ");
                return Request.CreateResponse(HttpStatusCode.OK, sequence);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Sets the session values, then builds a four-item list in this order: document type, cost
        /// center, user and language. The dataset from DBHandler is passed straight to
        /// GetDataSetResponse.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocumentViewScreenDetails(int UserID, int RoleID, int LanguageID, long DocumentTypeID, long Costcenterid)
        {
            try
            {
                Logger.InfoLog("Common controller:: Inside GetDocumentViewScreenDetails");
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;

                ArrayList pObj = new ArrayList();
                pObj.Add(DocumentTypeID);
                pObj.Add(Costcenterid);
                // Session :: User and Language preferences
                pObj.Add(SessionManager.UserID);
                pObj.Add(SessionManager.LanguageID);
                DBHandler DBH = new DBHandler();

                DataSet ds = DBH.GetDocumentViewScreenDetails(SessionManager.CompanyIndex, pObj);
                Logger.InfoLog("Common controller::Exiting GetDocumentViewScreenDetails");
                return GetDataSetResponse(ds, null);
            }
            catch (Exception)
            {
                throw;
            }
        }
        [HttpGet]
        public HttpResponseMessage SetCostCenterNodeFiles(int CompanyGUID, string UserName, int RoleID, int LanguageID, string guid, string param)
        {
            // The client's JSON array forms the start of the parameter list.
            ArrayList p1 = JsonConvert.DeserializeObject<ArrayList>(param);

            Logger.InfoLog("Administration:: Entering GetCostCenterListViewData");
            DBHandler DBH = new DBHandler();

            ArrayList pObj = new ArrayList();
            // Because the client items come first, the positions of CompanyGUID, guid, UserName,
            // RoleID and LanguageID shift with the array's length. PrimaryKeyValue is filled by
            // DBHandler but not returned to the client.
            pObj.AddRange(p1);
            pObj.Add(CompanyGUID);
            pObj.Add(guid);
            pObj.Add(UserName);
            pObj.Add(RoleID);
            pObj.Add(LanguageID);

            long PrimaryKeyValue = 0;

            DataSet ds = DBH.SetCostCenterNodeFiles(SessionManager.CompanyIndex, pObj, out PrimaryKeyValue);
            Logger.InfoLog("Administration:: Exiting GetCostCenterListViewData");
            return GetDataSetResponse(ds, null);
        }

        [HttpGet]
        public HttpResponseMessage GetNextPreviousRecords(string param)
        {
            // The deserialized array goes to the data layer unchanged. With no try/catch, any
            // exception reaches the Web API pipeline.
            ArrayList p1 = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = DBH.GetNextPreviousRecords(SessionManager.CompanyIndex, p1);

            return GetDataSetResponse(ds, null);
        }
        [HttpPost]
        public HttpResponseMessage GetCostCenterListViewData([FromBody] RequestObj obj)
        {
            DataSet ds = null;
            try
            {
                // obj.p1 must hold a JSON array. A parse failure is caught below like a database
                // failure.
                ArrayList p1 = JsonConvert.DeserializeObject<ArrayList>(obj.p1);

                Logger.InfoLog("Administration:: Entering GetCostCenterListViewData");
                DBHandler DBH = new DBHandler();
                ds = DBH.GetCostCenterListViewData(SessionManager.CompanyIndex, p1);
                Logger.InfoLog("Administration:: Exiting GetCostCenterListViewData");
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Administration:: GetCostCenterListViewData" + ex.StackTrace);
                // Sends ex.InnerException as the error body, which is null when the exception
                // wraps nothing.
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            return GetDataSetResponse(ds, null);
        }

        [HttpGet]
        public HttpResponseMessage GetCostCenterListViewDataByIDs(string param)
        {
            DataSet ds = null;
            try
            {
                // The array from the query string is passed on unchanged.
                ArrayList p1 = JsonConvert.DeserializeObject<ArrayList>(param);

                Logger.InfoLog("Administration:: Entering GetCostCenterListViewDataByIDs");
                DBHandler DBH = new DBHandler();
                ds = DBH.GetCostCenterListViewDataByIDs(SessionManager.CompanyIndex, p1);
                Logger.InfoLog("Administration:: Exiting GetCostCenterListViewDataByIDs");
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("GetCostCenterListViewDataByIDs:: GetCostCenterListViewDataByIDs" + ex.StackTrace);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            return GetDataSetResponse(ds, null);
        }
        //  Function to geta list of code given a primary key.


        [HttpGet]
        public HttpResponseMessage GetCodeData(long CostCenter, long ParentID, string DataXML, bool IsName,
            bool IsGroupCode)
        {
            try
            {
                // Builds six parameters in a fixed order: a null DataXML becomes "", the fourth
                // slot is always null, and IsGroupCode becomes 1 or 0.
                ArrayList pObj = new ArrayList();
                pObj.Add(CostCenter);
                pObj.Add(ParentID);
                pObj.Add((DataXML == null) ? "" : DataXML);
                pObj.Add(null);
                pObj.Add(IsName);
                pObj.Add((IsGroupCode == true) ? 1 : 0);
                DBHandler DBH = new DBHandler();
                ds = DBH.GetCodeData(SessionManager.CompanyIndex, pObj);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("RibbonGenerator:: GetCodeData" + ex.StackTrace);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            // Only the first table is returned. Without rows, the answer is an empty JSON array
            // with status OK, so the client always gets an array.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
            }
            return Request.CreateResponse(HttpStatusCode.OK, new string[0]);
        }
        // Function to get a data set for a give CCID
        [HttpGet]
        public HttpResponseMessage GetSelectionBoxData(int UserID, long ccid, string COlName)
        {
            try
            {
                // The fourth parameter is the constant 1, after the cost center, column name and
                // user.
                ArrayList pObj = new ArrayList();
                pObj.Add(ccid);
                pObj.Add(COlName);
                pObj.Add(UserID);
                pObj.Add(1);
                DBHandler DBH = new DBHandler();
                ds = DBH.GetCostCenterSelectionBoxData(SessionManager.CompanyIndex, pObj);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("RibbonGenerator:: GetCodeData" + ex.StackTrace);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            // A first table that has an ErrorMessage column is treated as a failure and answered
            // with an empty array and status OK, the same as no data.
            if (ds != null && ds.Tables.Count > 0 && !ds.Tables[0].Columns.Contains("ErrorMessage"))
            {
                return GetDataSetResponse(ds, null);
            }
            return Request.CreateResponse(HttpStatusCode.OK, new string[0]);
        }

        /// <summary>
        /// Loads the global preferences and copies each DBText/Value pair into
        /// SessionManager.Preferences. A key already present is skipped, so the earlier value stays
        /// and a repeated key in the result keeps its first value. Errors are logged and the method
        /// returns normally.
        /// </summary>
        public void FillSessionMangerPreferences()
        {
            try
            {
                NotificationHandler notificationHandler = new NotificationHandler(SessionManager.CompanyIndex);
                DataSet dsNotificationDetails = notificationHandler.GetGlobalPreferences();
                if (dsNotificationDetails != null && dsNotificationDetails.Tables.Count > 0)
                {
                    for (int i = 0; i < dsNotificationDetails.Tables[0].Rows.Count; i++)
                    {
                        // The key check runs before Add, so a key seen earlier is never added
                        // twice.
                        if (!SessionManager.Preferences.ContainsKey(dsNotificationDetails.Tables[0].Rows[i]["DBText"].ToString()))
                        {
                            SessionManager.Preferences.Add(dsNotificationDetails.Tables[0].Rows[i]["DBText"].ToString(), dsNotificationDetails.Tables[0].Rows[i]["Value"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("FillSessionMangerPreferences:: FillSessionMangerPreferences");
                Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
        }

        [HttpPost]
        public HttpResponseMessage UploadAttachments([FromBody] ReqAttachmentObj reqObj, int UserID, string UserName, int RoleID, int LangID)
        {
            try
            {
                // reqObj.guid carries base64 file content. Everything up to the first comma is
                // removed, so "data:image/png;base64,iVBOR..." keeps only the data. With no comma,
                // IndexOf gives -1 and the whole string is kept.
                string guid = reqObj.guid;
                // The stored name is a fresh GUID plus the extension, so the client's file name is
                // never used. The caller learns the name from the response.
                string FileName = Guid.NewGuid().ToString();
                string ChkType = reqObj.ChkType;
                guid = guid.Substring(guid.IndexOf(",") + 1);
                byte[] bytes = Convert.FromBase64String(guid);
                MemoryStream mStream = new MemoryStream(bytes);
                SessionManager.UserID = UserID;
                SessionManager.UserName = UserName;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LangID;
                // Preferences must be loaded after the session values are set and before the path
                // choice below reads them.
                FillSessionMangerPreferences();
                string path = string.Empty;
                // The global preference path is used only when UseGlobalPrefForFileUploadPath is
                // "1" and webfileuploadpath is non-empty. Otherwise the WebFileUploadsPath app
                // setting is used.
                if (SessionManager.Preferences.ContainsKey("UseGlobalPrefForFileUploadPath") && SessionManager.Preferences["UseGlobalPrefForFileUploadPath"] == "1")
                {
                    if (SessionManager.Preferences.ContainsKey("webfileuploadpath") && !string.IsNullOrEmpty(SessionManager.Preferences["webfileuploadpath"]))
                    {
                        path = SessionManager.Preferences["webfileuploadpath"];
                        Logger.ErrorLog("UploadFile Path -- Reading from GP -- ::  " + path);
                    }
                    else
                    {
                        path = ConfigurationManager.AppSettings["WebFileUploadsPath"];
                        Logger.ErrorLog("UploadFile Path -- Reading from WebConfig -- ::  " + path);
                    }
                }
                else
                {
                    path = ConfigurationManager.AppSettings["WebFileUploadsPath"];
                    Logger.ErrorLog("UploadFile Path -- Reading from WebConfig -- ::  " + path);
                }

                // Dots are removed from ChkType, so ".png" and "png" both give "<guid>.png".
                FileName = FileName + "." + ChkType.Replace(".", "");
                // Joins folder and name. A trailing slash or backslash, or a path containing
                // "http:", takes the name directly. A path containing \192 gets a backslash, and
                // anything else gets "/"; "D:\Uploads" gives "D:\Uploads/<guid>.pdf".
                if (path.EndsWith("/"))
                {
                    path = path + FileName;
                }
                else if (path.EndsWith(@"\"))
                {
                    path = path + FileName;
                }
                else if (path.Contains("http:"))
                {
                    path = path + FileName;
                }
                else if (path.Contains("\\192"))
                {
                    path = path + @"\" + FileName;
                }
                else
                {
                    path = path + "/" + FileName;
                }

                // PDF, text and Office types are written byte for byte. Every other type is
                // decoded as an image and re-encoded in the format ChkType names.
                if (ChkType.ToLower() == "pdf")
                {
                    File.WriteAllBytes(path, bytes);
                }
                else if (ChkType.ToLower() == "txt" || ChkType.ToLower() == "docx" || ChkType.ToLower() == "doc" || ChkType.ToLower() == "xlsx" || ChkType.ToLower() == "xls")
                {
                    File.WriteAllBytes(path, bytes);
                }
                else
                {
                    // Image.FromStream throws when the bytes are not an image, and the catch below
                    // turns that into a 500 response.
                    Image image = Image.FromStream(mStream) as Image;
                    if (ChkType.ToLower() == "jpg" || ChkType.ToLower() == "jpeg")
                    {
                        image.Save(path, ImageFormat.Jpeg);
                    }
                    else if (ChkType.ToLower() == "png")
                    {
                        image.Save(path, ImageFormat.Png);
                    }
                    else if (ChkType.ToLower() == "gif")
                    {
                        image.Save(path, ImageFormat.Gif);
                    }
                    else if (ChkType == "bmp")
                    {
                        image.Save(path, ImageFormat.Bmp);
                    }
                    else if (ChkType == "icon")
                    {
                        image.Save(path, ImageFormat.Icon);
                    }
                }
                // The generated file name is the caller's only handle on the stored file.
                return Request.CreateResponse(HttpStatusCode.OK, FileName);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Upload Image Error: " + ex.Message.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
        }
        [HttpPost]
        public HttpResponseMessage SetAddressQuick([FromBody] RequestObj obj)
        {
            try
            {
                // TransactionID is passed by reference, so DBHandler can set it. It is then
                // returned with the result through GetResponse.
                long TransactionID = 0;
                DBHandler DBH = new DBHandler();
                ArrayList p1 = JsonConvert.DeserializeObject<ArrayList>(obj.al);
                string p = DBH.SetAddressQuick(SessionManager.CompanyIndex, p1, ref TransactionID);
                return GetResponse(p, TransactionID);
            }
            catch (Exception e)
            {
                // Failures come back with status OK and a body prefixed "ErrorMessage:", so the
                // client must read the body to detect them.
                return Request.CreateErrorResponse(HttpStatusCode.OK, "ErrorMessage:" + e.Message);
            }
        }
        [HttpGet]
        public HttpResponseMessage GetCostCenterQuickViewSummary(int UserID, int RoleID, int LanguageID, long CostCenterID, string NodeID, long ShowInCCID, string DocDate, string CCXML, long AccountID, long QuickViewID)
        {
            Logger.InfoLog("ControlGenerator:: Entering GetCostCenterQuickViewSummary");
            try
            {
                // Packs ten values in a fixed order. NodeID, DocDate and CCXML are passed as the
                // caller's strings without parsing.
                DBHandler DBH = new DBHandler();
                DataSet ds = null;
                ArrayList p1 = new ArrayList();
                p1.Add(CostCenterID);
                p1.Add(NodeID);
                p1.Add(ShowInCCID);
                p1.Add(DocDate);
                p1.Add(CCXML);
                p1.Add(AccountID);
                p1.Add(QuickViewID);
                p1.Add(UserID);
                p1.Add(RoleID);
                p1.Add(LanguageID);
                ds = DBH.GetCostCenterQuickViewSummary(SessionManager.CompanyIndex, p1);

                Logger.InfoLog("ControlGenerator:: Exiting GetCostCenterQuickViewSummary");
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("ControlGenerator:: GetCostCenterQuickViewSummary" + ex.StackTrace);
                // Errors are logged with their stack trace and answered with a 500 whose body is
                // the inner exception.
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
        }
    }
}
