/*
 * Entity keyed by Regis_QSACRMTktTar with a single flag, SenInterno_QSACRMTktTar.
 */
using System.ComponentModel.DataAnnotations;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class QSACRMTicketTarea
    {
        [Key]
        public int Regis_QSACRMTktTar {get;set;}
        public bool SenInterno_QSACRMTktTar {get;set;}
    }
}
