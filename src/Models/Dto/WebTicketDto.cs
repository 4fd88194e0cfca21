/*
 * Filled by MapWebTicketToDto, with no ZipPwd and no Usuario. It keeps Email and Cerrable, which
 * are not stored columns on WebTicket, so their values are only those set in memory.
 */
using System;
using DRAVIRIO.Tickets.API.Models.Data;

namespace DRAVIRIO.Tickets.API.Models.Dto
{
    public class WebTicketDto
    {
        public long Id { get; set; }     
		public long UsuarioId {get;set;}
        public string Email { get; set; }
		public string Llave {get;set;}
        public long SisId { get; set; }
        public string SisDesc { get; set; }
		public string Pin {get;set;}
		public string Asunto {get;set;}
		/// <summary>
		/// Receives WebTicket.Texto.
		/// </summary>
		public string Text {get;set;}
		public string Estado {get;set;}        
		public long? ParentId {get;set;}
        public int? ModuloId { get; set; }
        public string ModuloDesc { get; set; }        
		public bool Leido {get;set;} 
        public int? Numero_QSACRMTktCab { get; set; }
        public bool Cerrable {get;set;} //automatico
		public DateTime UltimaRespuesta {get;set;}
		public DateTime DtCreated {get;set;} 
		public DateTime DtDeleted {get;set;}
    }
}
