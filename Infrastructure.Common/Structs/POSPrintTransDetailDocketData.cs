using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Value type, so assigning or passing it copies the fields, but Transactions and POSTerminal
    /// still point at the same objects. Zero-valued IDs and null references are the default when
    /// fields are left unset.
    /// </summary>
    public struct POSPrintTransDetailDocketData
    {
        public List<BrameviaTransactionModel> Transactions { get; set; }

        /// <summary>
        /// Details of the POS terminal printing this
        /// </summary>
        public BrameviaTerminalModel POSTerminal { get; set; }

        public string TableName { get; set; }
        public bool ShowDeleted { get; set; }
        public string UserName { get; set; }
        public string RoomName { get; set; }
        public int InvoiceID { get; set; }
        public long SiteID { get; set; }
        public bool ExcludeResSystem { get; set; }

        /// <summary>
        /// Distinguishes whether they are a supervisor and if so, who
        /// </summary>
        public int SupervisorID { get; set; }
        public int ActiveUserID { get; set; }
      
    }
}
