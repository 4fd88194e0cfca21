/*
 * Role with a long Id, a Codigo and a Nombre, all three copied by MapWebRoleToDto.
 */
namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class WebRole
    {
        public WebRole() {}
        
        public long Id { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }        
    }
}
