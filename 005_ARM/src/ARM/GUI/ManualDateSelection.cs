/*
 * A value type holding a start and an end DateTime and four independent Boolean switches, which
 * default to DateTime.MinValue and false.
 */
using System;

namespace ARM.GUI
{
    public struct ManualDateSelection
    {
        public DateTime Dt;
        public DateTime DtEnd;
        public Boolean UseTransport;
        public Boolean ShowMaket;
        public Boolean IsModify;
        public Boolean DataFix;
    }
}
