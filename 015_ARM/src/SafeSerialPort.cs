/*
 * Subclasses SerialPort so that Open keeps its own reference to the underlying stream and
 * suppresses that stream's finalizer. Dispose closes the kept stream and re-registers it for
 * finalization before the normal disposal runs. Exceptions from Open and from the close are both
 * swallowed.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Data.Common;
using System.IO.Ports;


namespace ARM
{
    public class SafeSerialPort : SerialPort
    {
        private Stream theBaseStream;

        public SafeSerialPort(string portName, int baudRate)
         : base(portName, baudRate)
        {
        }

        public new void Open()
        {
            try
            {
                // If base.Open throws, theBaseStream stays null; Dispose then meets that null
                // inside its own try and carries on.
                base.Open();
                theBaseStream = base.BaseStream;
                GC.SuppressFinalize(base.BaseStream);
            }
            catch
            {
            }
        }

        public new void Dispose()
        {
            Dispose(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Container != null)
            {
                Container.Dispose();
            }
            try
            {
                if (theBaseStream.CanRead)
                {
                    theBaseStream.Close();
                    GC.ReRegisterForFinalize(theBaseStream);
                }
            }
            catch
            {
            }

            base.Dispose(disposing);
        }
    }
}
