/*
 * Plain settable properties for one mailing record: an id, a begin and end date, a pay-by date, a
 * bill id, the bill's month and type, and an email address.
 */
using System;

namespace Common
{
    public class CompanyMailingInfo
    {
        public int Id { get; set; }
        public DateTime DBeg { get; set; }
        public DateTime DEnd { get; set; }
        public DateTime PayTo { get; set; }
        public int BillId { get; set; }
        public DateTime BillMonth { get; set; }
        public string BillType { get; set; }
        public string Email { get; set; }
    }
}
