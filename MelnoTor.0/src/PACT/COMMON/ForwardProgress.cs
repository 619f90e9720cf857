using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace PACT.COMMON
{
    public class ForwardProgress
    {
        /// <summary>
        /// Fills SessionManager.LicenseSettings from the licence document that
        /// AdminController.CheckClientLicenseWeb has verified: every element without child elements
        /// (e.g. &lt;POS&gt;FALSE&lt;/POS&gt;, &lt;MaxWebSessions&gt;5&lt;/MaxWebSessions&gt;) gives name -&gt; text.
        /// The signature is skipped.
        /// </summary>
        public static void LoadLicenseSettings(XmlDocument licenseXml)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            if (licenseXml != null && licenseXml.DocumentElement != null)
            {
                AddSettings(licenseXml.DocumentElement, settings);
            }
            SessionManager.LicenseSettings = settings;
        }

        private static void AddSettings(XmlElement parent, Dictionary<string, string> settings)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null || element.NamespaceURI == SignedXml.XmlDsigNamespaceUrl)
                    continue;
                if (element.SelectSingleNode("*") != null)
                    AddSettings(element, settings);
                else
                    settings[element.LocalName] = element.InnerText.Trim();
            }
        }

        /// <summary>
        /// The document prefix value sent to GetDocumentDefinition; a new instance carries no prefix,
        /// so this is the empty value the other callers send.
        /// </summary>
        public string GetFormattedCode()
        {
            return string.Empty;
        }
    }
}
