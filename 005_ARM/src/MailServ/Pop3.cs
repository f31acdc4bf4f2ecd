/*
 * A POP3 client built on TcpClient, whose instances also serve as plain records for single
 * messages (number, size, retrieved flag, body text). Connect opens the socket and, when SSL is
 * requested, wraps it in an SslStream authenticated against the host name given to the
 * constructor. It then reads the greeting and sends USER and PASS. List, Retrieve, Delete and
 * Disconnect send one command each and check that the reply starts with "+OK", throwing
 * ExceptionPop3 with the reply text otherwise. Write and Response pick the SSL stream or the raw
 * network stream from useSSL, so Connect must run before any other command.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Net.Security;

namespace MailServ
{
	public class Pop3 :  TcpClient
	{
		/// <summary>
		/// Message number from LIST, sent back in RETR and DELE.
		/// </summary>
		public  long number;
		public  long bytes;
		public  bool retrieved;
		/// <summary>
		/// Starts null; Retrieve appends each body line, and += on a null string simply yields the
		/// appended text.
		/// </summary>
		public  string message;

        private bool useSSL;
        /// <summary>
        /// Set only when useSSL is true; otherwise Write and Response use GetStream() directly.
        /// </summary>
        private Stream actualstream;

        /// <summary>
        /// Host name for the TLS certificate check, handed on to every record that List and
        /// Retrieve create.
        /// </summary>
        private string lOriginlHost;

        public Pop3(string inOriginlHost)
        {
            lOriginlHost = inOriginlHost;
        }

		public void Connect(string server, int port, string username, string password, bool usessl)
		{
            useSSL = usessl;
			base.Connect(server,port);

			string response;

            if (useSSL)
            {
                SslStream ssl_stream = new SslStream( GetStream() ); 
                // Authenticates against the constructor's host name rather than the server
                // argument; a failed handshake throws before the greeting is read.
                ssl_stream.AuthenticateAsClient(lOriginlHost); 
                actualstream = ssl_stream;
            }
            
            response = Response();
			if(response.Substring(0,3)!="+OK")
			{
				throw new MailServ.pop3.ExceptionPop3(response);
			}

			string request = "USER " + username + "\r\n";
			Write(request);
			response = Response();
			if(response.Substring(0,3)!="+OK")
			{
				throw new MailServ.pop3.ExceptionPop3(response);
			}

			request = "PASS " + password + "\r\n";
			Write(request);
			response = Response();
			if(response.Substring(0,3)!="+OK")
			{
				throw new MailServ.pop3.ExceptionPop3(response);
			}
		}

		public void Disconnect()
		{
			string response;

			string request = "QUIT\r\n";
			Write(request);

			response = Response();
			if(response.Substring(0,3)!="+OK")
			{
				throw new MailServ.pop3.ExceptionPop3(response);
			}
		}

		public  ArrayList List()
		{
			string response;

			ArrayList mailinfos = new ArrayList();

			string request = "LIST\r\n";
			Write(request);

			response = Response();
			if(response.Substring(0,3)!="+OK")
			{
				throw new MailServ.pop3.ExceptionPop3(response);
			}


			while(true)
			{
				response = Response();
				if(response==".\r\n")
				{
					return mailinfos;
				}

                // Each entry is an unconnected Pop3 used only to hold number and size.
                Pop3 mailinfo = new Pop3(lOriginlHost);
				char[] delimiter = {' '};
				// A line "1 1200\r\n" splits into "1" and "1200\r\n"; int.Parse accepts the
				// trailing CR/LF as white space, so bytes becomes 1200.
				string[] parms = response.Split(delimiter);
				mailinfo.number = int.Parse(parms[0]);
				mailinfo.bytes = int.Parse(parms[1]);
				mailinfo.retrieved = false;
				mailinfos.Add(mailinfo);
			}			
		}
			
		public Pop3 Retrieve(Pop3 rhs, bool IsDel)
		{
			string response;

			// A fresh record is returned; rhs itself is left unchanged.
			Pop3 mailinfo = new Pop3(lOriginlHost);
			mailinfo.bytes = rhs.bytes;
			mailinfo.number = rhs.number;

			string request = "RETR " + rhs.number.ToString() + "\r\n";
			Write(request);

			response = Response();
			if(response.Substring(0,3)!="+OK")
			{
				throw new MailServ.pop3.ExceptionPop3(response);
			}

			mailinfo.retrieved = true;

			while(true)
			{
				response = Response();
				if(response==".\r\n")
				{
					break;
				}
				// Response returns an empty string once the stream ends, so this stops the loop
				// instead of spinning forever.
				if(response.Length==0)
				{
					throw new MailServ.pop3.ExceptionPop3("Connection closed during RETR");
				}
				// Every line keeps its CRLF; a line the server dot-stuffed loses its added dot.
				mailinfo.message += response.StartsWith("..") ? response.Substring(1) : response;
			}

			// Under POP3, DELE only marks the message, and the server removes it at QUIT.
			if ( IsDel ) Delete( mailinfo );

			return mailinfo;
		}

		public void Delete(Pop3 rhs)
		{
			string response;

			string request = "DELE " + rhs.number.ToString() + "\r\n";
			Write(request);

			response = Response();
			if(response.Substring(0,3)!="+OK")
			{
				throw new MailServ.pop3.ExceptionPop3(response);
			}
		}

		void Write(string Message)
		{
			System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
			byte [] request_bytes = new byte[1024];
			request_bytes = encoding.GetBytes(Message);
            (useSSL ? actualstream : GetStream()).Write(request_bytes, 0, request_bytes.Length);
		}

		/// <summary>
		/// Reads one byte at a time so nothing past the LF is consumed, leaving the next line in
		/// the stream; returns the line with its CRLF, or whatever was read before end of stream.
		/// </summary>
		string Response()
		{
			System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
			MemoryStream server_buffer = new MemoryStream();
            Stream stream = useSSL ? actualstream : GetStream();
			while(true)
			{  
				byte [] buff = new Byte[2];
				int bytes = stream.Read(buff, 0, 1);
				if(bytes== 1)
				{
					server_buffer.WriteByte(buff[0]);

					if(buff[0] == '\n')
					{
						break;
					}
				}else
				{
					break;
				}
			}


			// GetBuffer can be longer than the data, so only Length bytes are decoded.
			return encoding.GetString(server_buffer.GetBuffer(),0,(int)server_buffer.Length);
		}
	}
}
