/*
 * Rating record tied to a WebTicket through TicketId and the virtual Ticket navigation. It carries
 * four byte? scores, a comment, a creation timestamp and a nullable deletion timestamp.
 */
using System;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class WebCalificacion
    {
        public int Id { get; set; }
        public long? TicketId { get; set; }
        public byte? Canales { get; set; }
        public byte? Interaccion { get; set; }
        public byte? TiemposResolucion { get; set; }
        public byte? Satisfaccion { get; set; }
        public string Comentario { get; set; }
        public DateTime DtCreated { get; set; }
        public DateTime? DtDeleted { get; set; }
        public virtual WebTicket Ticket { get; set; }
    }
}
