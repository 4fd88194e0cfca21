/*
 * Entity keyed by RegisQSACRMAbonos, holding a RegisCliCali number and a LimitadoQSACRMAbonos
 * flag.
 */
using System.ComponentModel.DataAnnotations;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class QSACRMAbono
    {
        [Key]
        public int RegisQSACRMAbonos {get;set;}
        public int RegisCliCali {get;set;}
        public bool LimitadoQSACRMAbonos {get;set;}
    }
}
