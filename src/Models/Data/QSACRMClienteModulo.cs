/*
 * Entity keyed by RegisQSACRMCliMod that ties RegisQSACRMCli, RegisQSACRMCliLlav and
 * RegisQSACRMMod numbers together, with an ActivoQSACRMCliMod flag.
 */
using System.ComponentModel.DataAnnotations;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class QSACRMClienteModulo
    {
        [Key]
        public int RegisQSACRMCliMod {get;set;}
        public int RegisQSACRMCli {get;set;}
        public int RegisQSACRMCliLlav {get;set;}
        public int RegisQSACRMMod {get;set;}
        public bool ActivoQSACRMCliMod {get;set;}
    }
}
