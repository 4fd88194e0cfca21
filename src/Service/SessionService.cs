using System;
using System.Linq;
using DRAVIRIO.Tickets.API.Data;
using DRAVIRIO.Tickets.API.Helpers;

namespace DRAVIRIO.Tickets.API.Service
{
    public class SessionService : BaseService
    {
        /// <summary>
        /// Any caller holding the session id can end that session; no ownership check is made.
        /// </summary>
        public void Logout(string sessionId)
        {
            ClearErrors();

            try
            {
                // A missing id is reported as not logged in rather than as missing data.
                if (string.IsNullOrEmpty(sessionId))
                {
                    SetError(Constants.Error.NoLoggeado, "Faltan datos en la peticion");
                    return;
                }
                using var db = new DataContext();
                var session = db.WebSessions.FirstOrDefault(x => x.SessionId == sessionId);
                if (session != null)
                {
                    db.Remove(session);
                    db.SaveChanges();
                }
                else
                {
                    // An unknown or already removed session is reported as an error, so a repeated
                    // logout fails.
                    SetError(Constants.Error.NoDatos, "No se encontro la sesion.");
                }
            }
            catch (Exception e)
            {
                SetError(Constants.Error.ErrorGeneral, "Error en servidor: " + e.Message);
            }
        }
    }
}
