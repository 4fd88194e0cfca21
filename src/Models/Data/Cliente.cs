/*
 * Customer entity keyed by RegisCli through [Key]. The mappers read only CuitCli, RazonSocialCli
 * and RegisCli from it.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class Cliente
    {
        public Cliente(){ }        
        public string CuitCli {get;set;}
        [Key]
        public int RegisCli {get;set;}
        public string RazonSocialCli {get;set;}
        public int RegisCliCali {get;set;}
        public string CodigoCli  {get;set;}
        public string RazonSocialBusCli{get;set;}
    }
}
