/*
 * Id is nullable, so the empty ClienteDto made by MapUserToItem has Id null. MapClienteToDto never
 * fills RegisCliCali.
 */
namespace DRAVIRIO.Tickets.API.Models.Dto
{
    public class ClienteDto
    {
        public string Cuit {get;set;}
        public string RazonSocial {get;set;}
        public int? Id {get;set;}
        public int RegisCliCali{get;set;}
    }
}
