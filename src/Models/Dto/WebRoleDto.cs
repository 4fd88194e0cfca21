/*
 * MapUserToItem uses a new empty instance, with Id 0 and null texts, when the user has no role.
 */
using DRAVIRIO.Tickets.API.Models.Data;

namespace DRAVIRIO.Tickets.API.Models.Dto
{
    public class WebRoleDto
    {
        public WebRoleDto() { }

        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public long Id { get; set; }
    }
}
