/*
 * Registration input with name, Cuit, email, phone country and number, a password with its
 * confirmation, and an optional RoleId that may be null.
 */
namespace DRAVIRIO.Tickets.API.Models.Dto
{
    public class UserRegisterDto
    {
        public string Nombre { get; set; }
        public string Apellido { get; set; }
        public string Cuit { get; set; }
        public string Email { get; set; }
        public string CelularPais { get; set; }
        public string Celular { get; set;}
        public string Clave { get; set; }
        public string ConfirmacionClave { get; set; }
        public long? RoleId { get; set; }
    }
}
