/*
 * Flat user view built by MapUserToItem. ClienteId is a non-nullable long, so a missing client
 * shows as 0. Role and Empresa are never null after mapping, though they can be empty objects.
 */
using System;
using DRAVIRIO.Tickets.API.Models.Data;

namespace DRAVIRIO.Tickets.API.Models.Dto
{
    public class Item
    {
        public long Id { get; set; }
        public long ClienteId { get; set; }
        public string Nombre { get; set; }
        public string Apellido { get; set; }
        public string Email { get; set; }
        public string CelularPais { get; set; }
        public string Celular { get; set; }
        public string VerifCode { get; set; }        
        public DateTime? VerifTime { get; set; }
        public WebRoleDto Role {get;set;}
        public ClienteDto Empresa {get;set;}
    }
}
