/*
 * Carries the login form values together with the company dropdown. The Display attributes supply
 * the field labels, and DataType.Password makes PassWord render as a password input.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;

namespace MelnoTor._0.Models.Login
{
    public class CompanyModel
    {

        public int CompanyIndex { get; set; }


        public int UserId { get; set; }


        /// <summary>
        /// The selected company is held as a string that matches a Value in ComList, separate from
        /// the numeric CompanyIndex.
        /// </summary>
        [Display(Name = "Company")]
        public string ComId { get; set; }

        public List<SelectListItem> ComList { get; set; }

        public string CompanyName { get; set; }


        [Display(Name = "User Name")]
        public string UserName { get; set; }

        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string PassWord { get; set; }
    }
}
