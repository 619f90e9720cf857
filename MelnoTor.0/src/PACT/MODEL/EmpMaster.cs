using System;

namespace PACT.MODEL
{
    /// <summary>
    /// An employee (cost center 50051) as the employee master screen posts it.
    /// </summary>
    public class EmpMaster : MasterNode
    {
        public long NodeID { get; set; }

        /// <summary>
        /// The node values with @NodeID first, then the session values.
        /// </summary>
        public string SaveEmpMaster(out long ReturnValue)
        {
            return SaveNode(NodeParameters(NodeID), "spPAY_SaveEmpMaster", out ReturnValue);
        }
    }
}
