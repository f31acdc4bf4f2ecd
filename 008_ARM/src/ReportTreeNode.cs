/*
 * Extends ViewTreeNode so each tree node can carry one DataRow.
 */
using System.Data;

namespace ARM {
    public class ReportTreeNode : ViewTreeNode {
        /// <summary>
        /// Null until assigned; the setter accepts any row without checks.
        /// </summary>
        public DataRow dataRow { get; set; }
    }
}
