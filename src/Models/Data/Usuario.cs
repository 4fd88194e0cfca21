/*
 * Entity keyed by Regis_Usu with one text column, MailNombre_Usu.
 */
using System.ComponentModel.DataAnnotations;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class Usuario
    {
        [Key]
        public int Regis_Usu {get;set;}
        public string MailNombre_Usu {get;set;}
    }
}
