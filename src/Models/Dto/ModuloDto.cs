/*
 * System.Text.Json writes and reads Regis_QSACRMCliMod under the JSON name "Id".
 */
using System.Text.Json.Serialization;

namespace DRAVIRIO.Tickets.API.Models.Dto
{
    public class ModuloDto
    {
        [JsonPropertyName(name: "Id")]
        public int Regis_QSACRMCliMod {get;set;}
        public string Modulo {get;set;}
    }
}
