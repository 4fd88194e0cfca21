/*
 * Holds four texts, CodigoCli, RazonSocialBusCli, Abono and Consultas, which are placed unchanged
 * into WebSessionLoginDto.AbonoInfo.
 */
namespace DRAVIRIO.Tickets.API.Models.Dto
{
    public class AbonoInfoDto
    {
        public string CodigoCli { get; set; }
        public string RazonSocialBusCli { get; set; }
        public string Abono { get; set; }
        public string Consultas { get; set; }
    }
}
