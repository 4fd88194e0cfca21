/*
 * User account with an optional ClienteId, a required RoleId, contact fields, a password, a
 * verification code and time, and a virtual Role navigation. WebUsuarioDto receives no Password,
 * and Item turns a null ClienteId into 0.
 */
using System;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class WebUsuario
    {
		public WebUsuario() {}

        public long Id { get; set; }        
        public long? ClienteId { get; set; }
        public long RoleId { get; set; }
        public string Nombre { get; set; }
        public string Apellido { get; set; }
        public string Email { get; set; }
        public string CelularPais { get; set; }
        public string Celular { get; set; }
        public string Password { get; set; }
        public string VerifCode { get; set; }
        public virtual WebRole Role { get; set; }
        public DateTime? VerifTime { get; set; }
    }
}
