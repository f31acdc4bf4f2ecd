/*
 * Exception raised by the POP3 client with the server's non-OK reply as its message.
 */
using System;

namespace MailServ.pop3
{
    class ExceptionPop3 : ApplicationException
    {
        public ExceptionPop3(string str) : base(str) { }
    }
}
