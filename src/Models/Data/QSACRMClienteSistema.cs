/*
 * Entity keyed by RegisQSACRMCliSis that ties RegisQSACRMSis, RegisQSACRMCliLlav and
 * RegisQSACRMCli numbers together, with an ActivoQSACRMCliSis flag.
 */
using System.ComponentModel.DataAnnotations;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class QSACRMClienteSistema
    {
        [Key]
        public int RegisQSACRMCliSis {get;set;}
        public int RegisQSACRMSis {get;set;}
        public int RegisQSACRMCliLlav {get;set;}
        public int RegisQSACRMCli{get;set;}
        public bool ActivoQSACRMCliSis { get; set; }
    }
}
