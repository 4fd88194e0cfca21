/*
 * One history entry with a kind, a name, a timestamp, content text and a read flag. It has no key
 * property, and TicketResponse.Historial holds a list of these.
 */
using System;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class TicketHistory
    {
        public string Tipo {get;set;}
        public string Nombre {get;set;}
        public DateTime Fecha {get;set;}
        public string Contenido {get;set;}
        public bool Leido {get;set;}
    }
}
