/*
 * Session DTO whose nested Usuario is null when the session's user was not loaded. The dates are
 * nullable here but are filled from non-nullable DateTime values.
 */
using System;
using DRAVIRIO.Tickets.API.Models.Data;

namespace DRAVIRIO.Tickets.API.Models.Dto
{
    public class WebSessionDto
    {
        public string Tipo {get;set;} 
		public long UsuarioId {get;set;} 
		public string Email {get;set;} 
		public string SessionId {get;set;} 
		public WebUsuarioDto Usuario {get;set;}
		public DateTime? DtCreated{get;set;}
        public DateTime? DtDeleted { get; set; }
    }
}
