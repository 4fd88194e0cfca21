/*
 * Entity keyed by Regis_QSACRMCliCont, with name, email and Interno texts. Regis_QSACRMCli and
 * ID_QSACRMWebUsu are plain int references with no navigation properties.
 */
using System.ComponentModel.DataAnnotations;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class QSACRMClienteContacto
    {
        [Key]
        public int Regis_QSACRMCliCont {get;set;}
        public int Regis_QSACRMCli { get; set; }
        public string Nombre_QSACRMCliCont {get;set;}
        public string Email_QSACRMCliCont {get;set;}
        public string Interno_QSACRMCliCont {get;set;}
        public int ID_QSACRMWebUsu {get;set;}
    }
}
