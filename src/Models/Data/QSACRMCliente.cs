/*
 * Entity keyed by RegisQSACRMCli, holding a RegisCli number, an integer CantConsultasQSACRMCli and
 * a RazSocialBusQSACRMCli text.
 */
using System.ComponentModel.DataAnnotations;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class QSACRMCliente
    {
        [Key]
        public int RegisQSACRMCli {get;set;}
        public int RegisCli {get;set;}
        public int CantConsultasQSACRMCli {get;set;}
        public string RazSocialBusQSACRMCli { get; set; }
    }
}
