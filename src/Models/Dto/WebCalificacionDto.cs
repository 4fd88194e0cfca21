/*
 * MapWebCalificacionToDto fills TicketId, the four scores and DtCreated, and leaves Comentario,
 * DtDeleted and Ticket null. Unlike WebCalificacion, this type has no Id.
 */
using System;

namespace DRAVIRIO.Tickets.API.Models.Dto
{
    public class WebCalificacionDto
    {
        public long? TicketId { get; set; }
        public byte? Canales { get; set; }
        public byte? Interaccion { get; set; }
        public byte? TiemposResolucion { get; set; }
        public byte? Satisfaccion { get; set; }
        public string Comentario { get; set; }
        public DateTime? DtCreated { get; set; }
        public DateTime? DtDeleted { get; set; }
        public WebTicketDto Ticket { get; set; }
    }
}
