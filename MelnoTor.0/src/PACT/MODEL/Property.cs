using System;

namespace PACT.MODEL
{
    /// <summary>
    /// A rental property (cost center 92) as the property screen posts it.
    /// </summary>
    public class Property : MasterNode
    {
        public long PropertyID { get; set; }

        /// <summary>
        /// The node values with @PropertyID first, then the session values.
        /// </summary>
        public string SaveProperty(out long ReturnValue)
        {
            return SaveNode(NodeParameters(PropertyID), "spREN_SaveProperty", out ReturnValue);
        }
    }
}
