/*
 * Runs one pass over the open, pending CRM headers of root web tickets. For each one it dates the
 * close from its last counted reply, or from the header's start when there is none. It closes the
 * header once that date is today or past, and emails the ticket's user on the day exactly the
 * notice number of days remain. Both day counts are read from web parameters at the start of the
 * pass. The user's address goes through the request-scoped HostService before the email is sent.
 */
using System;
using System.Linq;
using DRAVIRIO.Tickets.API.Data;
using DRAVIRIO.Tickets.API.Helpers;
using Microsoft.EntityFrameworkCore;

namespace DRAVIRIO.Tickets.API.Service
{
    /// <summary>
    /// Closes pending tickets that had no reply for CIETKT days, and warns the client ADVCTKT
    /// days before that close date. An exception propagates to the caller.
    /// </summary>
    public class BatchService
    {
        private readonly HostService _hostService;

        public BatchService(HostService hostService)
        {
            _hostService = hostService;
        }

        public void CloseAndNoticeTicket()
        {
            using var context = new DataContext();
            int diasCierre = int.Parse(context.WebParametro.First(x => x.Codigo == Constants.PARAMETER_CLOSETKT).Valor);
            int diasAviso = int.Parse(context.WebParametro.First(x => x.Codigo == Constants.PARAMETER_NOTICETKT).Valor);

            // ToList reads every matching row before the loop, which may call SaveChanges while it
            // goes through them.
            var pendientes = (from ticketCab in context.QSACRMTicketCab
                              join estado in context.QSACRMTicketEstado
                                  on ticketCab.Regis_QSACRMTktEstado equals estado.Regis_QSACRMTktEstado
                              join webTicket in context.WebTicket
                                  on ticketCab.PIN_WT equals webTicket.Pin
                              where !ticketCab.Cerrado && webTicket.ParentId == null
                                    && estado.Estado_QSACRMTktEstado == Constants.TICKETS_STATE_PENDING
                              select new { ticketCab, webTicket }).ToList();

            foreach (var pendiente in pendientes)
            {
                DateTime ultimaRespuesta = TicketService.GetUltimaRespuesta(context, pendiente.ticketCab.Regis_QSACRMTktCab)
                                           ?? pendiente.ticketCab.FechaInicio_QSACRMTktCab;
                // The time of day is dropped. Example: with diasCierre 10 and a last reply on the
                // 1st at 17:00, fechaCierre is the 11th at 00:00, so on the 8th diasRestantes is 3
                // and on the 11th it is 0.
                DateTime fechaCierre = ultimaRespuesta.Date.AddDays(diasCierre);
                int diasRestantes = (fechaCierre - DateTime.Today).Days;

                // Zero or negative means the close date has come or passed; each closed header is
                // saved at once, on its own.
                if (diasRestantes <= 0)
                {
                    pendiente.ticketCab.FechaCierre_QSACRMTktCab = DateTime.Now;
                    pendiente.ticketCab.Cerrado = true;
                    context.SaveChanges();
                }
                else if (diasRestantes == diasAviso)
                {
                    // A warning goes out only on the day exactly diasAviso days remain, so a pass
                    // that does not run that day sends none for the ticket. AsNoTracking keeps the
                    // rewritten Email below from being written back by a later SaveChanges in this
                    // loop.
                    var usuario = context.WebUsuarios.AsNoTracking().First(x => x.Id == pendiente.webTicket.UsuarioId);
                    usuario.Email = _hostService.GetTicketEmailsByHost(usuario.Email);
                    new EmailHelper().SendEmailNoticeCloseTicket(usuario,
                        pendiente.ticketCab.Numero_QSACRMTktCab.ToString(), pendiente.webTicket.Asunto,
                        fechaCierre.ToString("dd/MM/yyyy"));
                }
            }
        }
    }
}
