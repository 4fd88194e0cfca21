/*
 * Parameter row with an Id and Codigo, Nombre and Valor texts, which MapParametroToDto copies one
 * to one.
 */
namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class WebParametro
    {
        public int Id { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string Valor { get; set; }
    }
}
