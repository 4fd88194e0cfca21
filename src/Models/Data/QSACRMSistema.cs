/*
 * Entity keyed by Id, with a description and two byte values, Tipo and Sistema_QSACRMSis, each
 * limited to 0 to 255.
 */
using System.ComponentModel.DataAnnotations;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class QSACRMSistema
    {
        [Key]
        public int Id {get;set;}
        public string Descripcion {get;set;}
        public byte Tipo {get;set;}
        public byte Sistema_QSACRMSis {get;set;}
    }
}
