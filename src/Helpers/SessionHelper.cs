/*
 * Keeps the current flow's session in AsyncLocal storage and creates, finds and validates sessions
 * stored in the WebSessions table. SetSession fills the ambient values; the role checks and
 * GetUserId read them and return false or 0 when none is set. A stored session counts as active
 * while its DtCreated is newer than now minus SessionExpirationInSeconds, and this check is shared
 * by AddNewSession and ValidateSession. Password hashing is also provided here.
 */
using DRAVIRIO.Tickets.API.Data;
using DRAVIRIO.Tickets.API.Models.Data;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace DRAVIRIO.Tickets.API.Helpers
{
    public class SessionHelper
    {
        /// <summary>
        /// AsyncLocal values flow into awaited and spawned work, but values set inside a callee's
        /// flow are not seen by the caller.
        /// </summary>
        private static readonly AsyncLocal<string> sessionId = new AsyncLocal<string>();
        private static readonly AsyncLocal<WebSession> currentSession = new AsyncLocal<WebSession>();

        public static string SessionId
        {
            get => sessionId.Value;
            set => sessionId.Value = value;
        }

        public static WebSession CurrentSession
        {
            get => currentSession.Value;
            set => currentSession.Value = value;
        }

        public static void SetSession(WebSession session)
        {
            CurrentSession = session;
            // A null session throws here after CurrentSession has already been assigned.
            SessionId = session.SessionId;
        }

        public static bool IsAdm()
        {
            if (CurrentSession == null)
                return false;
            else
                return CurrentSession.Tipo.ToUpper().Equals("ADM");
        }
        public static bool IsCla()
        {
            if (CurrentSession == null)
                return false;
            else
                return CurrentSession.Tipo.ToUpper().Equals("CLA");
        }
        public static bool IsUsr()
        {
            if (CurrentSession == null)
                return false;
            else
                return CurrentSession.Tipo.ToUpper().Equals("USR");
        }

        public static long GetUserId()
        {
            if (CurrentSession == null)
                return 0;
            else
                return CurrentSession.UsuarioId;
        }

        /// <summary>
        /// Returns an existing active session when there is one, ignoring the email and tipo
        /// arguments; with a 3600-second expiry, a session created ten minutes earlier is reused
        /// and still expires one hour after its original creation.
        /// </summary>
        public static WebSession AddNewSession(string email, string tipo, long usuarioId)
        {
            using var ctx = new DataContext();
            WebSession webSession;

            //Busca que el usuario no tenga una session activa
            DateTime expirationDate = DateTime.Now.AddSeconds(-int.Parse(ConfigurationManager.AppSetting["SessionExpirationInSeconds"]));
            webSession = ctx.WebSessions.Include(x => x.Usuario).FirstOrDefault(x => x.UsuarioId == usuarioId && x.DtCreated > expirationDate);

            //En caso que no tenga session activa se le crea una
            if (webSession == null)
            {
                var session = new WebSession()
                {
                    Tipo = tipo,
                    UsuarioId = usuarioId,
                    Email = email,
                    SessionId = Guid.NewGuid().ToString(),
                    DtCreated = DateTime.Now,
                    DtDeleted = new DateTime(2000, 1, 1)
                };

                ctx.WebSessions.Add(session);
                ctx.SaveChanges();

                //Busca la session ya creada con los datos del usuario
                webSession = ctx.WebSessions.Include(x => x.Usuario).FirstOrDefault(x => x.SessionId == session.SessionId);
            }

            return webSession;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-256 and returns 64 lowercase hex characters; equal
        /// inputs always give equal strings.
        /// </summary>
        public static string PasswordHash(string password)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                //Cifrar contraseña
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(password));

                // Convertir de byte[] a string.
                return BitConverter.ToString(bytes).Replace("-", "").ToLower();
            }
        }

        public static int GetSecondsForExpiration()
        {
            // Convert.ToInt32 returns 0 for a missing setting, whereas AddNewSession's int.Parse
            // throws for the same case.
            return Convert.ToInt32(ConfigurationManager.AppSetting["SessionExpirationInSeconds"]);
        }

        /// <summary>
        /// Returns null for an unknown id, an expired session or any database error, the last being
        /// logged.
        /// </summary>
        public static WebSession ValidateSession(string id)
        {
            try
            {
                using var ctx = new DataContext();
                DateTime expirationDate = DateTime.Now.AddSeconds(-GetSecondsForExpiration());
                return ctx.WebSessions.Include(x => x.Usuario).FirstOrDefault(x => x.SessionId.Equals(id) && x.DtCreated > expirationDate);
            }
            catch (Exception ex)
            {
                new LoggerHelper().DebugLine("ERROR: " + ex.Message, "SessionHelper");
                return null;
            }
        }
    }
}
