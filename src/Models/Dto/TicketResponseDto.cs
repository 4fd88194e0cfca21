/*
 * Matches TicketResponse field for field. Historial reuses the data-layer TicketHistory type, and
 * after mapping its list is shared with the source.
 */
using System.Collections.Generic;
using DRAVIRIO.Tickets.API.Models.Data;

namespace DRAVIRIO.Tickets.API.Models.Dto
{
    public class TicketResponseDto
    {
        public int Id {get;set;}        
        public int? NumeroTicketCab {get;set;}   
        public string Asunto {get;set;}
        public string Pin {get;set;}
        public string Estado {get;set;}
        public bool Cerrado { get; set; }
        public bool? Cerrable { get; set; }
        public string Grupo {get;set;}
        public List<TicketHistory> Historial {get;set;}
    }
}
