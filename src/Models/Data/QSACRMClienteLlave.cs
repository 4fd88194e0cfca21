/*
 * Entity keyed by RegisQSACRMCliLlav that pairs the NroLlaveQSACRMCliLlav text with a
 * RegisQSACRMCli number and an active flag.
 */
using System.ComponentModel.DataAnnotations;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class QSACRMClienteLlave
    {
        [Key]
        public int RegisQSACRMCliLlav {get;set;}
        public string NroLlaveQSACRMCliLlav {get;set;}
        public int RegisQSACRMCli {get;set;}
        public bool ActivaQSACRMCliLlav {get;set;}
    }
}
