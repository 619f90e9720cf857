/*
 * Declares plain data holders nested in the controller, used as the shapes of request and response
 * bodies. They have no logic, so all behaviour lives in whatever code reads or fills their
 * properties. clsMain carries the notification fields flat, while clsNotificationJson groups the
 * title and message pairs into nested notification and data objects alongside a single recipient
 * string.
 */
using PACT.DBHandler;
using PACT.MODEL;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
       
        public class clsMain
        {
            public string Serverkey { get; set; }
            public string NotifTitle { get; set; }
            public string NotifMsg { get; set; }
            public string DataTitle { get; set; }
            public string DataMsg { get; set; }
            public string DeviceID { get; set; }
        }

        public class clsNotification
        {
            public string notifTitle { get; set; }
            public string notifMsg { get; set; }

        }

        public class clsData
        {
            public string dataTitle { get; set; }
            public string dataMsg { get; set; }
        }

        /// <summary>
        /// When serialized with default settings, these lowercase property names become the JSON
        /// keys exactly as written, so renaming them changes the wire format.
        /// </summary>
        public class clsNotificationJson
        {
            public clsNotification notification { get; set; }
            public clsData data { get; set; }
            public string to { get; set; }

        }


        public class clsNextPrevDoc
        {
            public string PNArray { get; set; }
        }

        public class clsUpload
        {
            public clsFiles Img { get; set; }
        }

        
        /// <summary>
        /// The default Web API JSON serializer writes a byte array such as gid as a base64 string.
        /// </summary>
        public class clsFiles
        {
            public int CompanyIndex { get; set; }
            public int UID { get; set; }
            public string UN { get; set; }
            public byte[] gid { get; set; }
            public string IE { get; set; }
        }

        public class Employee
        {
           
            public UJ UJ { get; set; }
        }
        public class UJ
        {
            public int CompanyIndex { get; set; }
            public int UID { get; set; }
            public string UN { get; set; }
            public int EmpID { get; set; }
            public string ATX { get; set; }
        }

        public class ProductDataJson
        {
            /// <summary>
            /// This is a public field rather than a property. The default JSON serializer still
            /// reads and writes it, but the list stays null when the key is absent, since nothing
            /// initializes it.
            /// </summary>
            public List<ProductColumnNames> ProductData;
        }
        public class ProductColumnNames
        {
            public int PID { get; set; }
            public string PC { get; set; }
            public string PNM { get; set; }
            public double SR { get; set; }
            public double QTY { get; set; }
        }

        public class CostCenter
        {
            public int CID { get; set; }
            public string UNM { get; set; }
            public string PWD { get; set; }
            public int LOCID { get; set; }
            public string RNM { get; set; }
            public string DESCP { get; set; }
        }
    }
}
