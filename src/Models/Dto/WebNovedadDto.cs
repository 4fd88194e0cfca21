/*
 * News DTO without DtDeleted. Id and Nuevo are nullable here, but MapNovedadToDto always sets
 * both.
 */
using System;

namespace DRAVIRIO.Tickets.API.Models.Dto
{
    public class WebNovedadDto
    {
        public long? Id { get; set; }
        public string Titulo { get; set; }
        public string Texto { get; set; }
        public bool Leida { get; set; }
        public bool? Nuevo { get; set; }
        public DateTime Vencimiento { get; set; }
        public DateTime DtCreated { get; set; }
    }
}
