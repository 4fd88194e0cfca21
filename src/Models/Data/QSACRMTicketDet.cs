/*
 * Entity keyed by Regis_QSACRMTktDet, with a response date, plain and HTML response texts, tarea
 * and estado numbers, and a SenCumplidoQSACRMTktDet flag. Each row stores a Regis_QSACRMTktCab
 * number, so several rows can carry the same QSACRMTicketCab key.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class QSACRMTicketDet
    {
        [Key]
        public int Regis_QSACRMTktDet {get;set;}
        public int Regis_QSACRMTktCab {get;set;}
        public DateTime FechaResp_QSACRMTktDet {get;set;}
        public string Respuesta_QSACRMTktDet {get;set;}
        public int RegisAtendio_Usu {get;set;}
        public string RespHTML_QSACRMTktDet {get;set;}
        public int Regis_QSACRMTktTar {get;set;}
        public string RespWebHTML_QSACRMTktDet {get;set;}
        /// <summary>
        /// Non-nullable here, unlike the int? estado on QSACRMTicketCab.
        /// </summary>
        public int Regis_QSACRMTktEstado {get;set;}
        public bool SenCumplidoQSACRMTktDet {get;set;}
    }
}
