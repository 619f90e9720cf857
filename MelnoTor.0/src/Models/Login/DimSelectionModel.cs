/*
 * Holds four working dimensions: location, division, store and register. For each one it keeps the
 * selected integer id, the SelectListItem options for its dropdown, and a display name. The
 * Display attributes label the id fields, which are what a form would post back.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;

namespace MelnoTor._0.Models.Login
{
    public class DimSelectionModel
    {

        [Display(Name = "Location")]
        public int LocationId { get; set; }
        public List<SelectListItem> LocationList { get; set; }
        public string LocationName { get; set; }


        [Display(Name = "Division")]
        public int DivisionId { get; set; }
        public List<SelectListItem> DivisionList { get; set; }
        public string DivisionName { get; set; }


        [Display(Name = "Store")]
        public int StoreId { get; set; }
        public List<SelectListItem> StoreList { get; set; }
        public string StoreName { get; set; }


        [Display(Name = "Register")]
        public int RegisterId { get; set; }
        public List<SelectListItem> RegisterList { get; set; }
        public string RegisterName { get; set; }

    }
}
