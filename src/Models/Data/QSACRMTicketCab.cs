/*
 * Entity keyed by Regis_QSACRMTktCab. It holds a start date, a number, a PIN_WT text, a Cerrado
 * flag, and int references to a tarea, an estado and RegisQSACRMCli.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class QSACRMTicketCab
    {
        [Key]
        public int Regis_QSACRMTktCab {get;set;}
        public DateTime FechaInicio_QSACRMTktCab {get;set;}
        /// <summary>
        /// Null when no closing date is stored, and the estado reference below is nullable as well.
        /// </summary>
        public DateTime? FechaCierre_QSACRMTktCab {get;set;}
        public int Numero_QSACRMTktCab {get;set;}
        public string PIN_WT {get;set;}
        public int? Regis_QSACRMTktEstado {get;set;}
        public int Regis_QSACRMTktTar {get;set;}
        public bool Cerrado {get;set;}
        public int RegisQSACRMCli {get;set;}
    }
}
