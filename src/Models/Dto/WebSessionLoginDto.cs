/*
 * Login response built by MapWebSessionToLoginDto from a session, its user, a Cliente, and
 * caller-supplied keys, service and AbonoInfo. IdCliente is int? but always receives the
 * non-nullable RegisCli.
 */
using System.Collections.Generic;

namespace DRAVIRIO.Tickets.API.Models.Dto
{
    public class WebSessionLoginDto
    {
        public string Tipo {get;set;} 
		public long UsuarioId {get;set;} 
        public AbonoInfoDto AbonoInfo {get;set;}
        public string Email {get;set;} 
		public string SessionId {get;set;} 
		public List<string> Keys {get;set;} 
        public string Nombre { get; set; }
        public string Apellido { get; set; }
		public int? IdCliente {get;set;}
		public string CuitCliente {get;set;}
		public string RazonSocial {get;set;}
		public string Servicio {get;set;}
		public long RoleId {get;set;} 
    }
}
