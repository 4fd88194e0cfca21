/*
 * Ticket entity with owner, key text, system and module ids with descriptions, subject, body,
 * status, an optional ParentId, a read flag and timestamps. MapWebTicketToDto renames Texto to
 * Text and leaves out ZipPwd and Usuario.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class WebTicket
    {
        public long Id { get; set; }     
		public long UsuarioId {get;set;}
		/// <summary>
		/// [NotMapped] keeps Email out of the database mapping, so it holds a value only when set
		/// in memory. Cerrable is marked the same way.
		/// </summary>
		[NotMapped] 
		public string Email {get;set;} 
		public string Llave {get;set;} 
        public long SisId { get; set; }
        public string SisDesc { get; set; }
		public string Pin {get;set;}
		public string Asunto {get;set;}
		public string Texto {get;set;}
		public string Estado {get;set;}        
		public long? ParentId {get;set;}
        public int? ModuloId { get; set; }
        public string ModuloDesc { get; set; }
        public string ZipPwd { get; set; }        
		public bool Leido {get;set;} 
        public int? Numero_QSACRMTktCab { get; set; }
		[NotMapped]
		public bool Cerrable {get;set;} //automatico
		public DateTime UltimaRespuesta {get;set;}
		public DateTime DtCreated {get;set;} 
		public DateTime DtDeleted {get;set;} 
		public virtual WebUsuario Usuario {get;set;}
    }
}
