/*
 * Entity keyed by RegisQSACRMMod, with a description and two byte fields, IndexQSACRMMod and
 * SistemaQSACRMMod, each limited to 0 to 255.
 */
using System.ComponentModel.DataAnnotations;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class QSACRMModulo
    {
        [Key]
        public int RegisQSACRMMod {get;set;}
        public string DescripcionQSACRMMod {get;set;}
        public byte IndexQSACRMMod {get;set;}
        public byte SistemaQSACRMMod{get;set;}
    }
}
