/*
 * Verification input pairing a long Id with a Codigo text.
 */
namespace DRAVIRIO.Tickets.API.Models.Dto
{
    public class UserVerifyDto
    {
        public long Id {get;set;}
        public string Codigo {get;set;}
    }
}
