/*
 * MapWebUsuarioToDto fills every field except Password and IdParent, which stay null. Role is null
 * when the user has no role.
 */
using DRAVIRIO.Tickets.API.Models.Data;

namespace DRAVIRIO.Tickets.API.Models.Dto
{
    public class WebUsuarioDto
    {
        public long? Id { get; set; }
        public long? ClienteId { get; set; }
        public string Nombre { get; set; }
        public string Apellido { get; set; }
        public string Email { get; set; }
        public string CelularPais { get; set; }
        public string Celular { get; set; }
        public string Password { get; set; }
        public string VerifCode { get; set; }
        public long? IdParent {get;set;}
        public WebRoleDto Role {get;set;}
    }
}
