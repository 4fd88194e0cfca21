/*
 * Lookup row with three text forms of a value, ValorDesplegado, ValorSeleccionado and ValorEnviar.
 * It also has optional MinCaracteres and MaxCaracteres counts that may be null.
 */
namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class WebCelularPais
    { 
        public WebCelularPais() { }

        public int Id { get; set; }
        public string ValorDesplegado { get; set; }
        public string ValorSeleccionado { get; set; }
        public string ValorEnviar { get; set; }
        public int? MinCaracteres { get; set; }
        public int? MaxCaracteres { get; set; }
    }
}
