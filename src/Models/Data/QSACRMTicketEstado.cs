/*
 * Entity keyed by Regis_QSACRMTktEstado whose only other column is the Estado_QSACRMTktEstado
 * text.
 */
using System.ComponentModel.DataAnnotations;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class QSACRMTicketEstado
    {
        [Key]
        public int Regis_QSACRMTktEstado {get;set;}
        public string Estado_QSACRMTktEstado {get;set;}
    }
}
