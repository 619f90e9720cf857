/*
 * Parses report filter preferences from an XML string into the flat lstColumn list. Two indexers
 * then scan that list in document order and return the first matching entry, or null.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace MelnoTor._0.Common
{
    public class ReptPreferencesList
    {
        public string Name { get; set; }
        public string Column { get; set; }
        public string MapField { get; set; } //Dim,Alpha&Alpha,Numeric&Numeric
        public string Value { get; set; }
        public string Condition { get; set; } // >,<,=,<= etc
        /// <summary>
        /// Zero unless MapField starts with CC_, in which case the constructor parses the rest as
        /// an integer.
        /// </summary>
        public int CostCenterID { get; set; }
    }

    public class RepPreferences
    {
        public List<ReptPreferencesList> lstColumn = new List<ReptPreferencesList>();
        public RepPreferences(string CustomPreferences)
        {
            XmlDocument doc = new XmlDocument();
            // Malformed XML makes LoadXml throw XmlException. A missing Name, Column or MapField
            // attribute throws NullReferenceException, and nothing here catches either.
            doc.LoadXml(CustomPreferences);
            XmlNodeList nodes = doc.SelectNodes("XML/Filters/WHERE");
            if (nodes != null && nodes.Count > 0)
            {
                foreach (XmlNode node in nodes)
                {
                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        if (node.ChildNodes[i].Name == "Filter")
                        {
                            // Every Filter under one WHERE element takes that element's Name with
                            // any @ removed, so those filters share a Name. MapField CC_12 gives
                            // CostCenterID 12, while a non-numeric remainder makes Convert.ToInt32
                            // throw FormatException.
                            lstColumn.Add(new ReptPreferencesList
                            {
                                Name = node.Attributes["Name"].Value.Replace("@", ""),
                                Column = node.ChildNodes[i].Attributes["Column"].Value,
                                MapField = node.ChildNodes[i].Attributes["MapField"].Value,

                                CostCenterID = node.ChildNodes[i].Attributes["MapField"].Value.StartsWith("CC_") ? Convert.ToInt32(node.ChildNodes[i].Attributes["MapField"].Value.Replace("CC_", "")) : 0,
                                Value = "",
                                Condition = ""

                            });



                        }
                    }

                }
            }
        }

        /// <summary>
        /// Compares Name with case-sensitive equality; when several entries share a Name, the first
        /// one is returned.
        /// </summary>
        public ReptPreferencesList this[string Name]
        {
            get
            {
                foreach (ReptPreferencesList obj in lstColumn)
                {
                    if (obj.Name == Name)
                        return obj;
                }
                return null;
            }

        }
        /// <summary>
        /// If both keys are given, both must match. If only MapField is non-empty, it alone
        /// decides, and if only CostCenterID is positive, it alone decides. With neither given,
        /// nothing matches and null is returned.
        /// </summary>
        public ReptPreferencesList this[int CostCenterID, string MapField]
        {
            get
            {
                foreach (ReptPreferencesList obj in lstColumn)
                {
                    if (((MapField != null && MapField != "") || CostCenterID > 0))
                    {
                        if (MapField != null && MapField != "" && CostCenterID > 0)
                        {
                            if (obj.MapField == MapField && obj.CostCenterID == CostCenterID)
                            {

                                return obj;
                            }

                        }
                        else if (MapField != null && MapField != "")
                        {
                            if (obj.MapField == MapField)
                            {
                                return obj;
                            }
                        }
                        else
                        {
                            if (obj.CostCenterID == CostCenterID)
                            {
                                return obj;
                            }
                        }
                    }
                }

                return null;
            }

        }
    }
}
