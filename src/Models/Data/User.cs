/*
 * Pairs a WebUsuario with its company Cliente, and MapUserToItem flattens this pair into Item.
 */
namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class User
    {
        public Cliente Empresa {get;set;}
        public WebUsuario Usuario { get; set; }
    }
}
