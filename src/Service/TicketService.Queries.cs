/*
 * Read-side ticket queries, each opening its own DataContext. GetPendingTickets starts from the
 * list GetTicketsInCrm returns and adds the CRM number, state, last reply and email to each ticket
 * with separate queries. GetItem checks the session's scope, then merges the web ticket's thread
 * with the CRM's replies into one history sorted by date, and reports failures through SetError
 * and a null result instead of throwing. The state text comes from GetEstado and is tested by
 * EsCerrable. GetUltimaRespuesta is static and is also called by BatchService with that service's
 * own context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVIRIO.Tickets.API.Data;
using DRAVIRIO.Tickets.API.Helpers;
using DRAVIRIO.Tickets.API.Models.Data;

namespace DRAVIRIO.Tickets.API.Service
{
    public partial class TicketService
    {
        #region Public methods

        /// <summary>
        /// Root web tickets that the CRM has taken and not closed, with their CRM number, state,
        /// last reply, user's email and whether the client may close them.
        /// </summary>
        public List<WebTicket> GetPendingTickets(string pin, string numeroTicket, DateTime? fechaDesde, DateTime? fechaHasta,
            string sistema)
        {
            using (var context = new DataContext())
            {
                List<WebTicket> list = GetTicketsInCrm(false, pin, numeroTicket, fechaDesde, fechaHasta, sistema);

                foreach (var ticket in list)
                {
                    // The header is matched by the ticket's PIN.
                    var QSACRMTicket = context.QSACRMTicketCab.FirstOrDefault(tc => tc.PIN_WT == ticket.Pin);
                    ticket.Numero_QSACRMTktCab = QSACRMTicket.Numero_QSACRMTktCab;
                    ticket.Estado = GetEstado(context, QSACRMTicket);
                    // With no counted reply, the web ticket's creation date is used as its last
                    // reply.
                    ticket.UltimaRespuesta = GetUltimaRespuesta(context, QSACRMTicket.Regis_QSACRMTktCab) ?? ticket.DtCreated;
                    // Null when no user row has the ticket's UsuarioId.
                    ticket.Email = context.WebUsuarios.Where(x => x.Id == ticket.UsuarioId).Select(x => x.Email).FirstOrDefault();
                    // Here only the state decides; the header's Cerrado flag is not checked,
                    // unlike in GetItem.
                    ticket.Cerrable = EsCerrable(ticket.Estado);
                }

                return list;
            }
        }

        /// <summary>
        /// A root web ticket of the session's scope with its CRM state and its history: the
        /// client's messages and the CRM's replies that are not internal, oldest first.
        /// </summary>
        public TicketResponse GetItem(int id)
        {
            // Reset first, so an error left by an earlier call is not reported for this one.
            ClearErrors();
            try
            {
                using (var context = new DataContext())
                {
                    // Null both for an unknown id and for a ticket outside the session's scope, so
                    // both give the same not-found answer.
                    var webTicket = FindRootTicketInScope(context, id);
                    if (webTicket == null)
                    {
                        SetError(Errors.ERR_CMN_NOT_FOUND_CODE, Errors.ERR_CMN_NOT_FOUND_MESSAGE);
                        return null;
                    }

                    // Cerrable stays false unless a CRM header is found below.
                    var response = new TicketResponse
                    {
                        Id = (int) webTicket.Id,
                        Pin = webTicket.Pin,
                        Asunto = webTicket.Asunto,
                        Cerrable = false,
                        Grupo = CheckGroup(webTicket.Pin)
                    };

                    // Every web ticket with this PIN, the root and its follow-ups, becomes a
                    // client entry. The inner join drops tickets whose user row is missing.
                    var historial = (from wt in context.WebTicket
                        join u in context.WebUsuarios on wt.UsuarioId equals u.Id
                        where wt.Pin == webTicket.Pin
                        select new TicketHistory
                        {
                            Tipo = "Cliente",
                            Nombre = u.Nombre + " " + u.Apellido,
                            Fecha = wt.DtCreated,
                            Contenido = wt.Texto,
                            Leido = wt.Leido
                        }).ToList();

                    // A ticket the CRM has not taken yet has no header, and its history holds only
                    // the client's messages.
                    var QSACRMTicket = context.QSACRMTicketCab.FirstOrDefault(tc => tc.PIN_WT == webTicket.Pin);
                    if (QSACRMTicket != null)
                    {
                        response.NumeroTicketCab = QSACRMTicket.Numero_QSACRMTktCab;
                        response.Estado = GetEstado(context, QSACRMTicket);
                        response.Cerrado = QSACRMTicket.Cerrado;
                        // Closable needs an open header in the pending or in-process state.
                        response.Cerrable = !QSACRMTicket.Cerrado && EsCerrable(response.Estado);

                        // Replies in state 11 and replies whose task is flagged internal are left
                        // out. The support name is the attending user's mail name, or null when no
                        // such user exists.
                        historial.AddRange(from td in context.QSACRMTicketDet
                            where td.Regis_QSACRMTktCab == QSACRMTicket.Regis_QSACRMTktCab
                                  && td.Regis_QSACRMTktEstado != 11
                                  && !context.QSACRMTicketTarea.Any(tt =>
                                      tt.Regis_QSACRMTktTar == td.Regis_QSACRMTktTar && tt.SenInterno_QSACRMTktTar)
                            select new TicketHistory
                            {
                                // Support entries take their read flag from the root web ticket,
                                // not from the reply itself.
                                Tipo = "Soporte",
                                Nombre = context.Usuario.Where(u => u.Regis_Usu == td.RegisAtendio_Usu)
                                    .Select(u => u.MailNombre_Usu).FirstOrDefault(),
                                Fecha = td.FechaResp_QSACRMTktDet,
                                Contenido = td.RespWebHTML_QSACRMTktDet,
                                Leido = webTicket.Leido
                            });
                    }

                    // Sorting after the merge interleaves client and support entries by date,
                    // oldest first.
                    response.Historial = historial.OrderBy(h => h.Fecha).ToList();
                    return response;
                }
            }
            catch (Exception e)
            {
                // Any exception becomes the unexpected-error code, with the exception's message
                // appended to its text.
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The date of the latest CRM reply to a ticket header, leaving out state 11; null when
        /// there is none.
        /// </summary>
        public static DateTime? GetUltimaRespuesta(DataContext context, int regisTicketCab)
        {
            // The cast to nullable makes FirstOrDefault return null, not DateTime's minimum, when
            // no reply matches; the newest-first order makes the first row the latest reply.
            return context.QSACRMTicketDet
                .Where(td => td.Regis_QSACRMTktCab == regisTicketCab && td.Regis_QSACRMTktEstado != 11)
                .OrderByDescending(td => td.FechaResp_QSACRMTktDet)
                .Select(td => (DateTime?) td.FechaResp_QSACRMTktDet)
                .FirstOrDefault();
        }

        #endregion

        private static string GetEstado(DataContext context, QSACRMTicketCab ticketCab)
        {
            // Null when no state row matches the header's state id.
            return context.QSACRMTicketEstado
                .Where(te => te.Regis_QSACRMTktEstado == ticketCab.Regis_QSACRMTktEstado)
                .Select(te => te.Estado_QSACRMTktEstado).FirstOrDefault();
        }

        private static bool EsCerrable(string estado)
        {
            // Compares the text with the two state constants; a null state is not closable.
            return estado == Constants.TICKETS_STATE_PENDING || estado == Constants.TICKETS_STATE_IN_PROCESS;
        }

        /// <summary>
        /// The users whose tickets the session sees: a CLA session every user of its client,
        /// otherwise the session's own user.
        /// </summary>
        private static List<long> GetScopeUserIds(DataContext context)
        {
            if (SessionHelper.IsCla())
            {
                // The session user is loaded to get its client. The list returned holds every user
                // of that client, the session user included.
                var user = context.WebUsuarios.FirstOrDefault(x => x.Id == SessionHelper.GetUserId());
                return context.WebUsuarios.Where(x => x.ClienteId == user.ClienteId).Select(x => x.Id).ToList();
            }

            return new List<long> { SessionHelper.GetUserId() };
        }

        /// <summary>
        /// The root web ticket with this id when its user is within the session's scope; null
        /// otherwise.
        /// </summary>
        private static WebTicket FindRootTicketInScope(DataContext context, int id)
        {
            // The scope list is built first and sent to the query as a Contains filter on
            // UsuarioId.
            var usuarios = GetScopeUserIds(context);
            return context.WebTicket.FirstOrDefault(wt =>
                wt.Id == id && wt.ParentId == null && usuarios.Contains(wt.UsuarioId));
        }
    }
}
