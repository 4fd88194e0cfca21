/*
 * Ticket summary with its history list, copied field for field into TicketResponseDto.
 * NumeroTicketCab and Cerrable are nullable, so absent values stay null after mapping.
 */
using System.Collections.Generic;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class TicketResponse
    {
        public int Id {get;set;}        
        public int? NumeroTicketCab {get;set;}        
        public string Asunto {get;set;}
        public string Pin {get;set;}
        public string Estado {get;set;}
        public bool Cerrado {get;set;}
        public string Grupo {get;set;}
        public bool? Cerrable { get; set; }
        public List<TicketHistory> Historial {get;set;}
    }
}
