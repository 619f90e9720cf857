using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using System.Web.Http;
using Newtonsoft.Json;
using PACT.COMMON;

namespace MelnoTor._0.Controllers
{
    /// <summary>
    /// Helpers that the web-service actions of MCommonController (SetCostCenter, SetDocument, SuspendDocument,
    /// GetReportData, SaveFieldService) call.
    /// </summary>
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// The request of the web-service actions is XML; a request sent as JSON ({"SetDocument":{...}}) is turned into that XML.
        /// </summary>
        private string GetRequest(string request)
        {
            request = (request ?? "").Trim();
            if (request.StartsWith("{"))
            {
                return JsonConvert.DeserializeXmlNode(request).OuterXml;
            }
            return request;
        }

        /// <summary>
        /// Checks the Owner and Password of a request against the user registry, as SetSessionManager does.
        /// Returns "" when they are valid, else a message with "Invalid Credentials".
        /// isPasswordEncrypted: the password is given as stored (encrypted) and is compared without decrypting.
        /// </summary>
        private string UserAuthentication(string userName, string password, bool isPasswordEncrypted)
        {
            try
            {
                long locationID;
                DataSet ds = new PACT.MODEL.Administration().GetClientUserDetails(0, userName, out locationID);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && !ds.Tables[0].Columns.Contains("ErrorMessage"))
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    string storedPassword = isPasswordEncrypted ? dr["Password"].ToString() : PACT.VIEWMODEL.AddUsersViewModel.Decrypt(dr);
                    if (dr["Status"].ToString() != "Active")
                    {
                        return "Invalid Credentials: the user is inactive.";
                    }
                    if (storedPassword == password)
                    {
                        return "";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("MCommonController:: UserAuthentication", ex);
            }
            return "Invalid Credentials";
        }

        /// <summary>
        /// The first table of a query of the caller on the company database; null when the query gives none.
        /// </summary>
        private DataTable GetDataTable(string query, int companyIndex)
        {
            DataSet ds = new MelnoTor._0.Models.General().ExecuteQuery(query, companyIndex);
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// The row of a master (account, product, currency, dimension node...) by its ID; null when it cannot be read.
        /// </summary>
        private DataSet GetDetails(int nodeID, int costCenterID, int companyIndex)
        {
            string table, key, codeColumn, nameColumn;
            if (!GetMasterTable(costCenterID, out table, out key, out codeColumn, out nameColumn))
            {
                return null;
            }
            return ExecuteParameterQuery(companyIndex, "SELECT * FROM " + table + " WITH(NOLOCK) WHERE " + key + "=@NodeID",
                new SqlParameter("@NodeID", nodeID));
        }

        /// <summary>
        /// The ID of a master by code or name (either may be empty), 0 when there is none. extra is either ",Column"
        /// (return that column of the row instead of the ID) or " OR Column=value" (a row with that value also matches;
        /// a row matching the code or name is preferred).
        /// </summary>
        private int GetID(string code, string name, int costCenterID, int companyIndex, string extra)
        {
            string table, key, codeColumn, nameColumn;
            if (!GetMasterTable(costCenterID, out table, out key, out codeColumn, out nameColumn))
            {
                return 0;
            }
            string column = key;
            string match = "(@Code<>'' AND " + codeColumn + "=@Code) OR (@Name<>'' AND " + nameColumn + "=@Name)";
            string where = match;
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@Code", code ?? ""));
            parameters.Add(new SqlParameter("@Name", name ?? ""));
            Match extraColumn = Regex.Match(extra ?? "", @"^\s*,\s*(\w+)\s*$");
            Match extraCondition = Regex.Match(extra ?? "", @"^\s*OR\s+(\w+)\s*=\s*(.*?)\s*$", RegexOptions.IgnoreCase);
            if (extraColumn.Success)
            {
                column = extraColumn.Groups[1].Value;
            }
            else if (extraCondition.Success)
            {
                where = "(" + match + ") OR " + extraCondition.Groups[1].Value + "=@Extra";
                long number;
                string value = extraCondition.Groups[2].Value.Trim('\'');
                parameters.Add(new SqlParameter("@Extra", long.TryParse(value, out number) ? (object)number : value));
            }
            DataSet ds = ExecuteParameterQuery(companyIndex, "SELECT TOP 1 " + column + " FROM " + table + " WITH(NOLOCK) WHERE " + where
                + " ORDER BY CASE WHEN " + match + " THEN 0 ELSE 1 END", parameters.ToArray());
            int id = 0;
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                int.TryParse(ds.Tables[0].Rows[0][0].ToString(), out id);
            }
            return id;
        }

        /// <summary>
        /// The account that a document column takes from another master: the value of column refColID (a column of
        /// ADM_CostCenterDef, e.g. a product's purchase account) of node nodeID of master refID; 0 when there is none.
        /// </summary>
        private int GetAccountReferences(int refID, int refColID, int nodeID, int companyIndex)
        {
            string table, key, codeColumn, nameColumn;
            if (!GetMasterTable(refID, out table, out key, out codeColumn, out nameColumn))
            {
                return 0;
            }
            DataSet dsColumn = ExecuteParameterQuery(companyIndex, "SELECT SysColumnName FROM ADM_CostCenterDef WITH(NOLOCK) WHERE CostCenterColID=@ColID",
                new SqlParameter("@ColID", refColID));
            if (dsColumn == null || dsColumn.Tables.Count == 0 || dsColumn.Tables[0].Rows.Count == 0
                || !Regex.IsMatch(dsColumn.Tables[0].Rows[0][0].ToString(), @"^\w+$"))
            {
                return 0;
            }
            DataSet ds = ExecuteParameterQuery(companyIndex, "SELECT " + dsColumn.Tables[0].Rows[0][0] + " FROM " + table + " WITH(NOLOCK) WHERE " + key + "=@NodeID",
                new SqlParameter("@NodeID", nodeID));
            int accountID = 0;
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                int.TryParse(ds.Tables[0].Rows[0][0].ToString(), out accountID);
            }
            return accountID;
        }

        /// <summary>
        /// Table, ID column, code column and name column of a master; false when the master has no table.
        /// </summary>
        private static bool GetMasterTable(int costCenterID, out string table, out string key, out string codeColumn, out string nameColumn)
        {
            switch (costCenterID)
            {
                case 5:
                    table = "ADM_Features"; key = "FeatureID"; codeColumn = nameColumn = "Name";
                    return true;
                case 6:
                    table = "ADM_PRoles"; key = "RoleID"; codeColumn = nameColumn = "Name";
                    return true;
                case 7:
                    table = "ADM_Users"; key = "UserID"; codeColumn = nameColumn = "UserName";
                    return true;
                case 11:
                    table = "COM_UOM"; key = "UOMID"; codeColumn = nameColumn = "UnitName";
                    return true;
                case 12:
                    table = "COM_Currency"; key = "CurrencyID"; codeColumn = nameColumn = "Name";
                    return true;
            }
            BaseController.GetTableColumns(costCenterID, out table, out key, out nameColumn);
            codeColumn = costCenterID == 2 ? "AccountCode" : costCenterID == 3 ? "ProductCode" : "Code";
            return !string.IsNullOrEmpty(table);
        }

        /// <summary>
        /// Runs a query with parameters on the company database; null (and a log line) when it fails.
        /// </summary>
        private static DataSet ExecuteParameterQuery(int companyIndex, string query, params SqlParameter[] parameters)
        {
            try
            {
                return Util.GetDataSet(companyIndex, query, parameters);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("MCommonController:: " + query, ex);
                return null;
            }
        }

        /// <summary>
        /// The reference data that a linked column of a document takes from its reference (the action GetLinkReferenceData
        /// with the values of a web-service request).
        /// </summary>
        private DataSet GetLinkReferenceData(int costCenterColID, int docID, int nodeID, string date, int userID, int companyIndex)
        {
            ArrayList arrayList = new ArrayList();
            arrayList.Add(Convert.ToInt64(costCenterColID));
            arrayList.Add(Convert.ToInt64(docID));
            arrayList.Add(Convert.ToInt64(nodeID));
            arrayList.Add(date);
            arrayList.Add(Convert.ToInt64(0));
            arrayList.Add("");
            arrayList.Add("");
            arrayList.Add("0");
            arrayList.Add("0");
            arrayList.Add("0");
            arrayList.Add(null);
            arrayList.Add("0");
            arrayList.Add("0");
            arrayList.Add("0");
            arrayList.Add("");
            arrayList.Add(userID);
            arrayList.Add(SessionManager.LanguageID);
            arrayList.Add(SessionManager.RoleID);
            return new PACT.DBHandler.DBHandler().GetReferenceData(companyIndex, arrayList);
        }

        /// <summary>
        /// Unit, conversion, average rate, product type and default accounts of a product on today's date (the parameters
        /// of CommonController.GetProductTypeDetails, average rate asked); ccXml gives the dimensions (location) of the line.
        /// </summary>
        private DataSet GetProductTypeDetails(int productID, string ccXml, int costCenterID, int companyIndex, int userID, int roleID, int uomID)
        {
            ArrayList param = new ArrayList();
            param.Add(Convert.ToInt64(productID));
            param.Add(string.Empty);
            param.Add(Convert.ToInt64(uomID));
            param.Add(string.IsNullOrWhiteSpace(ccXml) ? "<XML></XML>" : ccXml);
            param.Add(costCenterID);
            param.Add(DateTime.Now.ToString("dd/MMM/yyyy"));
            param.Add(0);
            param.Add(1);
            param.Add(true);
            param.Add(0);
            param.Add(userID);
            param.Add(roleID);
            param.Add(SessionManager.LanguageID);
            for (int i = 0; i < 12; i++)
            {
                param.Add(false);
            }
            param.Add(0);
            return new PACT.DBHandler.DBHandler().GetProductTypeDetails(companyIndex, param);
        }

        /// <summary>
        /// The share of a footer amount (a whole-document value) that falls on a line: in proportion of the line's gross to
        /// the document's gross.
        /// </summary>
        private double CalcFooterDistrubution(double footerAmount, double lineGross, double documentGross)
        {
            if (documentGross == 0)
            {
                return 0;
            }
            return footerAmount * lineGross / documentGross;
        }

        /// <summary>
        /// A value escaped for XML text or a double-quoted attribute.
        /// </summary>
        private string GetValidXml(string value)
        {
            return (value ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// A column or report name made a valid XML element name: other characters become "_", and a name that does not
        /// start with a letter or "_" gets a leading "_".
        /// </summary>
        private string ReplaceName(string name)
        {
            string elementName = Regex.Replace(name ?? "", @"[^\w.\-]", "_");
            if (elementName.Length == 0 || !(char.IsLetter(elementName[0]) || elementName[0] == '_'))
            {
                elementName = "_" + elementName;
            }
            return elementName;
        }

        /// <summary>
        /// Copies an attachment named in a request (a file under CCFileUploadsPath) into the file store (FileUploadsPath)
        /// under a new GUID name and returns that name (GUID.extension); "-1" when the file is not there.
        /// </summary>
        private string GetImageFileName(int companyIndex, string fileName)
        {
            try
            {
                string root = HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory;
                string sourceFolder = Path.GetFullPath(Path.Combine(root, ConfigurationManager.AppSettings["CCFileUploadsPath"]));
                string source = Path.GetFullPath(Path.Combine(sourceFolder, fileName));
                if (!source.StartsWith(sourceFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar) || !File.Exists(source))
                {
                    return "-1";
                }
                string storedName = Guid.NewGuid().ToString() + Path.GetExtension(source);
                string storeFolder = Path.Combine(root, ConfigurationManager.AppSettings["FileUploadsPath"]);
                Directory.CreateDirectory(storeFolder);
                File.Copy(source, Path.Combine(storeFolder, storedName));
                return storedName;
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("MCommonController:: GetImageFileName company " + companyIndex, ex);
                return "-1";
            }
        }

        // The text fields (dcAlpha1..34) of the field-service (attendance) document, as SaveFieldService reads them.
        private static readonly string[] FieldServiceAlphaColumns =
        {
            null, "CheckInDate", "CheckInTime", "CheckOutDate", "CheckOutTime", "TotalTime", "InLongitude", "InLatitude", "InSourceType",
            "InDeviceID", "InAddress1", "InAddress2", "InCity", "InState", "InCountry", "InPINCODE", "OutLongitude", "OutLatitude",
            "OutSourceType", "OutDeviceID", "OutAddress1", "OutAddress2", "OutCity", "OutState", "OutCountry", "OutPINCODE", null, null,
            "LocCheckInDate", "LocCheckInTime", "LocCheckOutDate", "LocCheckOutTime", null, "CheckInMode", "CheckOutMode"
        };

        /// <summary>
        /// The document XML (rows for spDOC_SetTempInvDoc) of an attendance document: its lines as they are (dt), with the
        /// check-in of Param as a new line, or its check-out (and the total time) on the line that is still open.
        /// </summary>
        private string SetFieldServiceDocumentXML(DataTable dt, Dictionary<string, dynamic> Param)
        {
            List<Dictionary<int, string>> lines = new List<Dictionary<int, string>>();
            List<long> lineDetailsIDs = new List<long>();
            List<string> lineCostCenters = new List<string>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Dictionary<int, string> alpha = new Dictionary<int, string>();
                for (int k = 1; k < FieldServiceAlphaColumns.Length; k++)
                {
                    if (FieldServiceAlphaColumns[k] != null)
                    {
                        alpha[k] = dt.Rows[i][FieldServiceAlphaColumns[k]].ToString();
                    }
                }
                lines.Add(alpha);
                lineDetailsIDs.Add(Convert.ToInt64(dt.Rows[i]["DocDetailsID"]));
                StringBuilder costCenters = new StringBuilder();
                foreach (DataColumn column in dt.Columns)
                {
                    if (column.ColumnName.EndsWith("_Key") && dt.Rows[i][column] != DBNull.Value)
                    {
                        costCenters.Append(column.ColumnName.Substring(0, column.ColumnName.Length - 4) + "=" + Convert.ToInt64(dt.Rows[i][column]) + ", ");
                    }
                }
                lineCostCenters.Add(costCenters.ToString());
            }

            int open = lines.FindLastIndex(l => l[1] != "" && l[3] == "");
            Dictionary<int, string> line;
            if (Convert.ToString(Param["ChkType"]) == "Out" && open >= 0)
            {
                line = lines[open];
            }
            else
            {
                line = new Dictionary<int, string>();
                lines.Add(line);
                lineDetailsIDs.Add(0);
                lineCostCenters.Add(Convert.ToString(Param["LineCCdata"]).Replace(",", ", "));
            }
            foreach (KeyValuePair<string, dynamic> value in Param)
            {
                int k;
                if (value.Key.StartsWith("dcAlpha") && int.TryParse(value.Key.Substring(7), out k))
                {
                    line[k] = Convert.ToString(value.Value);
                }
            }
            if (Convert.ToString(Param["ChkType"]) == "Out")
            {
                line[19] = Convert.ToString(Param["DeviceID"]);
                DateTime inDate, inTime, outDate, outTime;
                string inDateText, inTimeText, outDateText, outTimeText;
                line.TryGetValue(1, out inDateText);
                line.TryGetValue(2, out inTimeText);
                line.TryGetValue(3, out outDateText);
                line.TryGetValue(4, out outTimeText);
                if (DateTime.TryParse(inDateText, out inDate) && DateTime.TryParse(inTimeText, out inTime)
                    && DateTime.TryParse(outDateText, out outDate) && DateTime.TryParse(outTimeText, out outTime))
                {
                    line[5] = CalculateTotalTime(inDate, inTime, outDate, outTime);
                }
            }
            else
            {
                line[9] = Convert.ToString(Param["DeviceID"]);
            }

            StringBuilder xml = new StringBuilder();
            for (int i = 0; i < lines.Count; i++)
            {
                xml.Append("\u0011<Row><AccountsXML></AccountsXML>");
                xml.Append("<Transactions DocSeqNo=\"" + (i + 1) + "\" DocDetailsID=\"" + lineDetailsIDs[i] + "\" LinkedInvDocDetailsID=\"0\" LinkedFieldName=\"\" ");
                xml.Append("ProductID=\"" + Param["ProductID"] + "\" IsScheme=\"\" Quantity=\"1\" Unit=\"1\" UOMConversion=\"1\" UOMConvertedQty=\"1\" ");
                xml.Append("Rate=\"0\" Gross=\"0\" IsQtyIgnored=\"1\" AverageRate=\"0\" StockValue=\"0\" StockValueFC=\"0\" RefNO=\"\" ");
                xml.Append("LineNarration=\"" + GetValidXml(Convert.ToString(Param["LineNarration"])) + "\" CurrencyID=\"1\" ExchangeRate=\"1\" ");
                xml.Append("DebitAccount=\"" + Param["DebitAccount"] + "\" CreditAccount=\"" + Param["CreditAccount"] + "\" ></Transactions>");
                xml.Append("<Numeric Query=\"\" ></Numeric>");
                xml.Append("<Alpha Query=\"");
                foreach (KeyValuePair<int, string> alpha in lines[i])
                {
                    xml.Append("dcAlpha" + alpha.Key + "='" + GetValidXml(alpha.Value).Replace("'", "''") + "', ");
                }
                xml.Append("\" ></Alpha>");
                xml.Append("<CostCenters Query=\"" + lineCostCenters[i] + "\" ></CostCenters>");
                xml.Append("<EXTRAXML></EXTRAXML></Row>");
            }
            return xml.ToString();
        }
    }
}
