using System;
using System.Collections;

namespace PACT.MODEL
{
    /// <summary>
    /// A rental unit (cost center 93) as the unit screens post it.
    /// </summary>
    public class Units : MasterNode
    {
        public long UnitID { get; set; }
        public long PropertyID { get; set; }

        /// <summary>
        /// @UnitID, @PropertyID, the other node values and the session values.
        /// </summary>
        public string SaveUnits(out long ReturnValue)
        {
            ArrayList param = NodeParameters(UnitID);
            param.Insert(1, PropertyID);
            return SaveNode(param, "spREN_SaveUnits", out ReturnValue);
        }

        /// <summary>
        /// @UnitID, @StatusID, @StaticFieldsQuery and the session values.
        /// </summary>
        public string QuickUpdateUnit(out long ReturnValue)
        {
            ArrayList param = new ArrayList();
            param.Add(UnitID);
            param.Add(StatusID);
            param.Add(StaticFieldsQuery ?? "");
            return SaveNode(param, "spREN_QuickUpdateUnit", out ReturnValue);
        }
    }
}
