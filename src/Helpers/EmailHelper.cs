/*
 * Builds HTML notification emails and sends them over SMTP, using settings read once from the
 * "Smtp" configuration section. SendEmail chooses a body generator and a default subject from an
 * integer email type, collects recipients from a semicolon-separated address string, and hands the
 * send to a background task so the caller does not wait for delivery. Body and subject are
 * instance fields shared between calls: SendEmailNoticeCloseTicket fills the body first and then
 * calls SendEmail, whose close-ticket case leaves that body in place. Templates are HTML files
 * under a views folder in the current directory, filled by plain placeholder replacement.
 */
using DRAVIRIO.Tickets.API.Models.Data;
using System;
using System.IO;
using System.Net.Mail;
using System.Threading.Tasks;

namespace DRAVIRIO.Tickets.API.Helpers
{
    public class EmailHelper
    {
        /// <summary>
        /// Message body for the next send; SendEmail overwrites it only for the register, password
        /// and test types, so the close-ticket notice depends on it being set beforehand.
        /// </summary>
        private string body = "";
        private string subject = "";
        private string mailFrom;
        private string mailFromName;
        private string pwd;
        private string host;
        private int port;
        private bool ssl;

        /// <summary>
        /// One logger per EmailHelper, so every line from this instance goes to the file that
        /// logger chose at construction.
        /// </summary>
        private LoggerHelper logger = new LoggerHelper();

        public EmailHelper()
        {
            // int.Parse and bool.Parse throw if Port or SSL is missing or malformed, so
            // construction fails instead of sending with guessed defaults.
            var smtpConf = ConfigurationManager.AppSetting.GetSection("Smtp");
            mailFrom = smtpConf["EmailFromAddress"];
            mailFromName = smtpConf["EmailFromName"];
            pwd = smtpConf["Password"];
            host = smtpConf["Host"];
            port = int.Parse(smtpConf["Port"]);
            ssl = bool.Parse(smtpConf["SSL"]);
        }

        /// <summary>
        /// El metodo envia un email
        /// </summary>
        /// <param name="webUsuario">Destinatario</param>
        /// <param name="emailType">0: Verificación de cuenta, 1: Inicio de cambio de contraseña, 2: Cambio de contraseña, 3: Aviso de cierre de ticket, 4: Prueba</param>
        /// <param name="customSubject">opcional</param>
        public void SendEmail(WebUsuario webUsuario, int emailType, string customSubject = null)
        {
            try
            {
                logger.DebugLine($"1. Antes de SWITCH email type", "EmailHelper");
                // Unknown types hit the empty default and keep whatever body and subject the
                // previous call on this instance left (both start as empty strings).
                switch (emailType)
                {
                    case Constants.EMAIL_REGISTER_USER:
                        body = GenerateEmailVerificationUser(webUsuario);
                        // The custom subject wins whenever it is non-null, including an empty
                        // string.
                        subject = (customSubject != null) ? customSubject : "Correo de verificacion DRAVIRIO.";
                        break;
                    case Constants.EMAIL_START_CHANGE_PWD:
                        body = GenerateEmailStartChangePwd(webUsuario);
                        subject = (customSubject != null) ? customSubject : "Código para recuperación de constraseña DRAVIRIO.";
                        break;
                    case Constants.EMAIL_CHANGE_PWD:
                        body = GenerateEmailChangePwd(webUsuario);
                        subject = (customSubject != null) ? customSubject : "Cambio de contraseña DRAVIRIO.";
                        break;
                    case Constants.EMAIL_NOTICE_CLOSE_TICKET:
                        // The default text keeps its literal {numero_ticket} and {dias_cierre}
                        // placeholders; SendEmailNoticeCloseTicket passes an already filled
                        // subject to avoid them.
                        subject = (customSubject != null) ? customSubject : "Sistema DRAVIRIO – Su ticket {numero_ticket} se cerrará dentro de {dias_cierre} días";
                        break;
                    case Constants.EMAIL_TEST:
                        body = GenerateEmailTest();
                        subject = (customSubject != null) ? customSubject : "Sistema DRAVIRIO – Tickes – prueba de selector de entorno";
                        break;
                    default:
                        break;
                }

                logger.DebugLine($"2. Antes de crear object SmtpClient", "EmailHelper");
                // Authenticates with the configured sender address and password rather than the
                // process's default credentials.
                var server = new SmtpClient(host, port)
                {
                    UseDefaultCredentials = false,
                    Credentials = new System.Net.NetworkCredential(mailFrom, pwd),
                    EnableSsl = ssl,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                };

                logger.DebugLine($"3. Antes de crear object MailMessage", "EmailHelper");
                var mnsj = new MailMessage();
                mnsj.Subject = subject;

                //Se separan mails por el char ';'
                string[] mails = webUsuario.Email.Split(';');
                foreach (string mail in mails)
                {
                    if (!string.IsNullOrWhiteSpace(mail))
                    {
                        logger.DebugLine($"3.1. Se enviara el mail a: {mail.Trim()}", "EmailHelper");
                        mnsj.To.Add(new MailAddress(mail.Trim()));
                    }
                }

                // The sender shown to recipients is the configured address with its configured
                // display name.
                mnsj.From = new MailAddress(mailFrom, mailFromName);
                mnsj.Body = body;
                mnsj.IsBodyHtml = true;

                logger.DebugLine($"4. Antes de ejecutar Task de envio", "EmailHelper");
                logger.DebugLine($"5. Antes de enviar mail de tipo {emailType} - Subject del mail: {subject}", "EmailHelper");

                // Runs on the thread pool, so SendEmail returns before delivery and SMTP failures
                // are only logged here, never reported to the caller; client and message are
                // disposed after the attempt and must not be touched once handed over.
                Task.Run(() =>
                {
                    try
                    {
                        server.Send(mnsj);
                        logger.DebugLine("6. Email enviado correctamente", "EmailHelper");
                    }
                    catch (Exception ex)
                    {
                        logger.DebugLine("ERROR: " + ex.Message, "EmailHelper");
                    }
                    finally
                    {
                        server.Dispose();
                        mnsj.Dispose();
                    }
                });
            }
            catch (Exception ex)
            {
                // Catches template, address and configuration errors raised before the send
                // starts; this fresh logger writes to a file named for the current second, not to
                // the instance's file.
                LoggerHelper logger = new LoggerHelper();
                logger.DebugLine("ERROR: " + ex.Message, "EmailHelper");
            }
        }

        /// <summary>
        /// Este metodo prepara los datos para generar el mail y envia el email.
        /// </summary>
        /// <param name="webUsuario">Destinatario</param>
        /// <param name="nroTicket">Nro de ticket a cerrar</param>
        /// <param name="titleTicket">Titutlo del ticket a cerrar</param>
        /// <param name="dateClose">fecha de cierre formato DD/MM/YYYY</param>
        public void SendEmailNoticeCloseTicket(WebUsuario webUsuario, string nroTicket, string titleTicket, string dateClose)
        {
            // Must run before SendEmail, since the close-ticket case there does not build a body.
            GenerateEmailNoticeCloseTicket(nroTicket, titleTicket, dateClose);
            // Only the dd/MM/yyyy form is accepted; any other format throws FormatException, which
            // is not caught in this method.
            DateTime closeDate = DateTime.ParseExact(dateClose, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // Difference in whole days between the close date and today's midnight: a close date
            // five days ahead gives 5, a past date gives a negative number.
            int diasCierre = (closeDate - DateTime.Today).Days;

            string customSubject = "Sistema DRAVIRIO – Su ticket {numero_ticket} se cerrará dentro de {dias_cierre} días";
            customSubject = customSubject.Replace("{numero_ticket}", nroTicket);
            customSubject = customSubject.Replace("{dias_cierre}", diasCierre.ToString());

            SendEmail(webUsuario, Constants.EMAIL_NOTICE_CLOSE_TICKET, customSubject);
        }

        private void GenerateEmailNoticeCloseTicket(string nroTicket, string titleTicket, string dateClose)
        {
            // Resolved against the process working directory; File.ReadAllText throws if the
            // template is absent.
            string path = Directory.GetCurrentDirectory() + "/views";
            string filename = "emailNoticeCloseTicket.html";
            string str = File.ReadAllText(Path.Combine(path, filename));

            // Replace substitutes every occurrence, and the values go into the HTML exactly as
            // passed.
            str = str.Replace("{numero_ticket}", nroTicket);
            str = str.Replace("{titulo_ticket}", titleTicket);
            str = str.Replace("{fecha_cierre}", dateClose);

            body = str;
        }

        private string GenerateEmailVerificationUser(WebUsuario webUsuario)
        {
            string path = Directory.GetCurrentDirectory() + "/views";
            string filename = "emailVerificationUser.html";
            string str = File.ReadAllText(Path.Combine(path, filename));

            // The name is upper-cased before insertion; a null Nombre throws here.
            str = str.Replace("{nombre_usuario}", webUsuario.Nombre.ToUpper());
            str = str.Replace("{codigo_verificacion}", webUsuario.VerifCode.ToString());

            return str;
        }

        private string GenerateEmailStartChangePwd(WebUsuario webUsuario)
        {
            string path = Directory.GetCurrentDirectory() + "/views";
            string filename = "emailStartChangePwd.html";
            string str = File.ReadAllText(Path.Combine(path, filename));

            str = str.Replace("{nombre_usuario}", webUsuario.Nombre.ToUpper());
            str = str.Replace("{codigo_verificacion}", webUsuario.VerifCode.ToString());

            return str;
        }

        private string GenerateEmailChangePwd(WebUsuario webUsuario)
        {
            string path = Directory.GetCurrentDirectory() + "/views";
            string filename = "emailChangePwd.html";
            string str = File.ReadAllText(Path.Combine(path, filename));

            // This template takes only the name, no verification code.
            str = str.Replace("{nombre_usuario}", webUsuario.Nombre.ToUpper());

            return str;
        }

        private string GenerateEmailTest()
        {
            // Fixed plain text, sent with IsBodyHtml still set.
            return "Hola mundo";
        }
    }
}
