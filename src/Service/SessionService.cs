/*
 * Logs users in and out against the WebUsuarios and WebSessions tables. Login matches the email
 * and the hashed password, rejects unverified accounts, and creates a session through
 * SessionHelper. It then fills its out parameters with the user's key list, the client record and
 * the subscription details. Logout deletes the WebSessions row for a session id. Both methods
 * report failures through SetError instead of throwing, and Login returns null on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVIRIO.Tickets.API.Data;
using DRAVIRIO.Tickets.API.Helpers;
using DRAVIRIO.Tickets.API.Models.Data;
using DRAVIRIO.Tickets.API.Models.Dto;
using Microsoft.EntityFrameworkCore;

namespace DRAVIRIO.Tickets.API.Service
{
    public class SessionService : BaseService
    {
        /// <summary>
        /// Opens (or reuses) the session of a verified user whose email and password match, and
        /// returns the client's keys, the client, the kind of service and the subscription info.
        /// </summary>
        public WebSession Login(WebUsuarioDto model, out List<string> sistemas, out Cliente cliente, out string tipoSession, out AbonoInfoDto abonoInfoDto)
        {
            ClearErrors();
            // The out parameters start as null, so every early return, including the catch, leaves
            // them defined.
            sistemas = null;
            cliente = null;
            tipoSession = null;
            abonoInfoDto = null;

            try
            {
                using var db = new DataContext();
                // The password is hashed before the query, so it is compared with the stored hash;
                // a wrong email and a wrong password give the same error.
                string password = SessionHelper.PasswordHash(model.Password);
                var usuario = db.WebUsuarios.Include(x => x.Role).FirstOrDefault(x => x.Email == model.Email && x.Password == password);
                if (usuario == null)
                {
                    SetError(Errors.ERR_SES_INVALID_LOGIN_CODE, Errors.ERR_SES_INVALID_LOGIN_MESSAGE);
                    return null;
                }
                // A null VerifTime rejects the login even when the credentials are correct, and no
                // session is created.
                if (usuario.VerifTime == null)
                {
                    SetError(Errors.ERR_SES_INVALID_LOGIN_VERIF_CODE, Errors.ERR_SES_INVALID_LOGIN_VERIF_MESSAGE);
                    return null;
                }

                var session = SessionHelper.AddNewSession(usuario.Email, usuario.Role.Codigo, usuario.Id);

                // A user with no matching client still gets a session and the key list, but
                // tipoSession and abonoInfoDto stay null.
                var clienteUsuario = db.Cliente.FirstOrDefault(x => x.RegisCli == usuario.ClienteId);
                cliente = clienteUsuario;
                sistemas = new CRMService().GetKeyList(usuario);

                if (clienteUsuario != null)
                {
                    var abono = db.QSACRMAbono.FirstOrDefault(x => x.RegisCliCali == clienteUsuario.RegisCliCali);
                    // With no QSACRMAbono row, or with LimitadoQSACRMAbonos false, this gives
                    // "Ilimitado"; a row with the flag true gives "Limitado".
                    tipoSession = abono != null && abono.LimitadoQSACRMAbonos ? "Limitado" : "Ilimitado";
                    abonoInfoDto = new AbonoInfoDto()
                    {
                        CodigoCli = clienteUsuario.CodigoCli,
                        RazonSocialBusCli = clienteUsuario.RazonSocialBusCli,
                        Abono = db.ClienteCalificacion.Where(x => x.RegisCliCali == clienteUsuario.RegisCliCali).Select(x => x.DescriCliCali).FirstOrDefault(),
                        Consultas = db.QSACRMCliente.Where(x => x.RegisCli == clienteUsuario.RegisCli).Select(x => x.CantConsultasQSACRMCli.ToString()).FirstOrDefault()
                    };
                }

                return session;
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
                return null;
            }
        }

        public void Logout(string sessionId)
        {
            ClearErrors();

            try
            {
                // Null or empty ids are refused before the database is opened; an unknown id
                // reports the same error code with a different message.
                if (string.IsNullOrEmpty(sessionId))
                {
                    SetError(Errors.ERR_SES_INVALID_LOGOUT_CODE, "Faltan datos en la peticion");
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
                    SetError(Errors.ERR_SES_INVALID_LOGOUT_CODE, "No se encontro la sesion.");
                }
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, "Error en servidor: " + e.Message);
            }
        }
    }
}
