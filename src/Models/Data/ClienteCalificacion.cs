/*
 * Entity keyed by RegisCliCali, with an int code, a description text and an abbreviation text.
 */
using System.ComponentModel.DataAnnotations;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class ClienteCalificacion
    {
        [Key]
        public int RegisCliCali { get; set; }
        public int CodigoCliCali { get; set; }
        public string DescriCliCali { get; set; }
        public string AbrevCliCali { get; set; }
    }
}
