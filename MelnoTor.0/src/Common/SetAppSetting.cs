/*
 * Loads per-company settings from configuration into the ASP.NET session. When the 77-Company app
 * setting begins with the text of DBIndex, seven NameValueCollection sections under SeventySeven
 * are read. Each non-null section is copied into its own string dictionary, and the dictionaries
 * and an AppSetting object are then stored in session under fixed keys. Without a match the
 * dictionaries stay empty but are still stored.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Collections.Specialized;
using System.Configuration;

namespace MelnoTor._0.Common
{
    public class SetAppSetting
    {
        /// <summary>
        /// Needs HttpContext.Current with session state available. The 77-Company and RecordCount
        /// app settings must also exist; a missing one makes its ToString call throw
        /// NullReferenceException.
        /// </summary>
        public static void AppSessionSettimng(int DBIndex)
        {
            AppSetting objAppSetting = new AppSetting();
            Dictionary<string, string> AlphaSetting = new Dictionary<string, string>();
            Dictionary<string, string> NumericSettimg = new Dictionary<string, string>();
            Dictionary<string, string> CostCenterId = new Dictionary<string, string>();
            Dictionary<string, string> DimensionSeting = new Dictionary<string, string>();
            Dictionary<string, string> CompanyDetails = new Dictionary<string, string>();
            Dictionary<string, string> CommonSeting = new Dictionary<string, string>();
            Dictionary<string, string> SpecificationSeting = new Dictionary<string, string>();
            Dictionary<string, string> DimNodeSeting = new Dictionary<string, string>();
            NameValueCollection NVSpecification = new NameValueCollection();
            NameValueCollection NVCommon = new NameValueCollection();
            NameValueCollection NVAlpha = new NameValueCollection();
            NameValueCollection NVDimension = new NameValueCollection();
            NameValueCollection NVNumeric = new NameValueCollection();
            NameValueCollection NVCostCenterID = new NameValueCollection();
            NameValueCollection NVDimNode = new NameValueCollection();
            // This is a text prefix test, not numeric equality. With 77-Company set to 12, DBIndex
            // 1 and 12 both match while 2 does not.
            if (System.Configuration.ConfigurationManager.AppSettings["77-Company"].ToString().StartsWith(DBIndex.ToString()))
            {
                // GetSection returns null for an undeclared section, which the null checks below
                // skip. A section whose handler does not produce a NameValueCollection makes the
                // cast throw InvalidCastException.
                NVSpecification = (NameValueCollection)ConfigurationManager.GetSection("SeventySeven/MO/Specification");
                NVCommon = (NameValueCollection)ConfigurationManager.GetSection("SeventySeven/Common");
                NVDimension = (NameValueCollection)ConfigurationManager.GetSection("SeventySeven/MO/Dimension");
                NVNumeric = (NameValueCollection)ConfigurationManager.GetSection("SeventySeven/MO/Numeric");
                NVCostCenterID = (NameValueCollection)ConfigurationManager.GetSection("SeventySeven/MO/CostCenterID");
                NVAlpha = (NameValueCollection)ConfigurationManager.GetSection("SeventySeven/MO/Alpha");
                NVDimNode = (NameValueCollection)ConfigurationManager.GetSection("SeventySeven/MO/DimNode");
            }

            // Each loop pairs AllKeys[i] with the value at the same index, so keys and values stay
            // aligned. The counter is reset before each later loop, and the first loop uses this
            // initial 0.
            int i = 0;
            if (NVDimension != null)
            {
                foreach (string key in NVDimension.AllKeys)
                {
                    DimensionSeting.Add(key, NVDimension[i]);
                    i = i + 1;
                }
            }
            if (NVNumeric != null)
            {
                i = 0;
                foreach (string key in NVNumeric.AllKeys)
                {
                    NumericSettimg.Add(key, NVNumeric[i]);
                    i = i + 1;
                }
            }
            if (NVCostCenterID != null)
            {
                i = 0;
                foreach (string key in NVCostCenterID.AllKeys)
                {
                    CostCenterId.Add(key, NVCostCenterID[i]);
                    i = i + 1;

                }
            }

            if (NVAlpha != null)
            {
                i = 0;
                foreach (string key in NVAlpha.AllKeys)
                {
                    AlphaSetting.Add(key, NVAlpha[i]);
                    i = i + 1;
                }
            }

            if (NVDimNode != null)
            {
                i = 0;
                foreach (string key in NVDimNode.AllKeys)
                {
                    DimNodeSeting.Add(key, NVDimNode[i]);
                    i = i + 1;
                }
            }

            if (NVSpecification != null)
            {
                i = 0;
                foreach (string key in NVSpecification.AllKeys)
                {
                    SpecificationSeting.Add(key, NVSpecification[i]);
                    i = i + 1;
                }
            }

            if (NVCommon != null)
            {
                i = 0;
                foreach (string key in NVCommon.AllKeys)
                {
                    CommonSeting.Add(key, NVCommon[i]);
                    i = i + 1;
                }
            }
            #region Session settings
            // HttpSessionState.Add replaces an existing item with the same name, so calling this
            // again overwrites the previous company's settings. Readers must use these exact keys,
            // including CosCenterID.
            HttpContext.Current.Session.Add("Alpha", AlphaSetting); //Session dictionary for Alpha
            HttpContext.Current.Session.Add("Numeric", NumericSettimg); //Session dictionary for Numeric
            HttpContext.Current.Session.Add("CosCenterID", CostCenterId);//Session dictionary for CostCenterID
            HttpContext.Current.Session.Add("Dimension", DimensionSeting);//Session dictionary Dimension
            // CompanyDetails is never filled in this method, so this entry is an empty dictionary.
            HttpContext.Current.Session.Add("CompanyContactDetails", CompanyDetails);
            HttpContext.Current.Session.Add("DimNode", DimNodeSeting);//Session dictionary DimNode
            HttpContext.Current.Session.Add("Common", CommonSeting);
            HttpContext.Current.Session.Add("Specification", SpecificationSeting);
            #endregion

            // RecordCount is stored as a raw string. If it is missing, this throws after the
            // dictionaries are already in session, leaving no AppSetting entry.
            objAppSetting.RecordCount = System.Configuration.ConfigurationManager.AppSettings["RecordCount"].ToString();
            objAppSetting.SevenCompany = System.Configuration.ConfigurationManager.AppSettings["77-Company"].ToString();

            HttpContext.Current.Session.Add("AppSetting", objAppSetting); // Session for objAppSetting class, which have RecordCount and 77-Company
        }
    }

}
