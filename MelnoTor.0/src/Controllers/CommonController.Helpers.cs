namespace MelnoTor._0.Controllers
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// The query that a QueryCode of GetDataSet/GetDataTable/ExecuteQuery_ReturnString names, built from its parameters;
        /// "" for an unknown code.
        /// </summary>
        private string GetQuery(string QueryCode, string p1, string p2, string p3)
        {
            switch (QueryCode)
            {
                case "IsValidSelection":
                    return IsValidSelection(p1, p2, p3);
                case "GetLinkedDocuments":
                    return GetLinkedDocuments(p1, p2, p3);
                case "GetInvBinDetails":
                    return GetInvBinDetailsQuery(p1);
                default:
                    PACT.COMMON.Logger.ErrorLog("CommonController:: GetQuery unknown QueryCode " + QueryCode);
                    return "";
            }
        }
    }
}
