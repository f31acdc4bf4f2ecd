/*
 * Defines bit masks for transport settings (send methods, send options and e-mail settings), so
 * several of these options can be combined into one integer value.
 */
using ARM;
using System.Net.Mail;
using System.Windows.Forms;
using MimeKit;
using Select.HtmlToPdf;
using mime = MimeKit;

namespace Common
{
    internal partial class dbManager
    {
        /// <summary>
        /// Each member is a distinct power of two, so values combine with bitwise OR and are tested
        /// with AND; a new member needs a bit no other member uses.
        /// </summary>
        private enum TransportCombineMasks
        {
            //Способ отправки
            email_enable = 1, uppd_enable = 2, savefile_enable = 4,
            // Варианты отправки
            send_permanently = 2048, webapi_enabled = 4096, 
            // Настройки электронной почты
            email_pop3_smtp_same_password = 8, email_smtp_ssl = 16, email_proxy_enable = 32, email_inbody = 64, email_pop3_ssl = 256, email_old_sending_type = 512, email_UUEncode = 1024,
            /// <summary>
            /// continuously uses bit 128, which sits between email_inbody (64) and email_pop3_ssl
            /// (256); for example, 1 | 16 | 128 = 145 sets email_enable, email_smtp_ssl and
            /// continuously.
            /// </summary>
            email_del_afteread = 8192, garpok_enabled = 16384, continuously = 128
        }
    }
}
