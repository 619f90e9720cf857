/*
 * Holds login input, the company and view dropdowns with their selections, and the user's
 * language, company, location and division ids with their option lists. Only GetLanguages does any
 * work, querying the database directly.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Web;
using System.Web.Mvc;

namespace MelnoTor._0.Models.Login
{
    public class LoginModel
    {

        [Display(Name = "User Name")]
        public string UserName { get; set; }

        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string PassWord { get; set; }

        /// <summary>
        /// The company is picked as an integer index here, while CompanyModel uses a string ComId.
        /// </summary>
        [Display(Name = "Company")]
        public int CompanyIndex { get; set; }

        public List<SelectListItem> ComList { get; set; }

        public string CompanyName { get; set; }


        public int UserId { get; set; }


        [Display(Name = "View")]
        public int ViewId { get; set; }

        public List<SelectListItem> ViewList { get; set; }

        public string ViewName { get; set; }

        public int LanguageId { get; set; }
        public string LanguageCode { get; set; }
        public int CompanyId { get; set; }
        public int LocationId { get; set; }
        public int DivisionId { get; set; }
        public List<SelectListItem> CompanyList { get; set; }
        public List<SelectListItem> LocationList { get; set; }
        public List<SelectListItem> DivisionList { get; set; }




        public DataSet GetLanguages()
        {
            PACT.DBHandler.DBHandler dbHandler = new PACT.DBHandler.DBHandler();
            ArrayList param = new ArrayList();
            // Passes company index 0 and an empty parameter list rather than
            // SessionManager.CompanyIndex, so it can run before a company is chosen. The result is
            // returned as-is.
            DataSet dslocation = dbHandler.GetLanguages(0, param);

            return dslocation;

        }
    }
}
