/*
 * Session record that ties SessionId and Email to a UsuarioId, with an optional loaded WebUsuario.
 * DtDeleted is a non-nullable DateTime, so an unset value is DateTime.MinValue.
 */
using System;
using System.Text.Json.Serialization;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class WebSession
    {
        public long Id { get; set; }
        public string Tipo {get;set;} 
		public long UsuarioId {get;set;} 
		public string Email {get;set;} 
		public string SessionId {get;set;} 
		public DateTime DtCreated {get;set;} 
		public DateTime DtDeleted {get;set;} 
		public WebUsuario Usuario {get;set;}
    }
}
