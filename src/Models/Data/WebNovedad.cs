/*
 * News item with a title, text, expiry, read flag and timestamps. SetNuevo sets Nuevo from the
 * number of calendar months since DtCreated.
 */
using System;

namespace DRAVIRIO.Tickets.API.Models.Data
{
    public class WebNovedad
    {
        public long Id { get; set; }
        public string Titulo { get; set; }
        public string Texto { get; set; }
        public DateTime Vencimiento { get; set; }
        public bool Leida { get; set; }
        public bool Nuevo { get; set; }
        public DateTime DtCreated { get; set; }
        public DateTime DtDeleted { get; set; }

        public void SetNuevo()
        {
            // Counts month boundaries using local time and ignores the day of the month. Created
            // in month 11 and checked in month 2 of the next year gives 1*12 + 2 - 11 = 3, so
            // Nuevo is false. Created in month 12 gives 2, so Nuevo is true. A DtCreated in the
            // future gives a negative count and also sets Nuevo true.
            var months = (DateTime.Now.Year - this.DtCreated.Year) * 12 + DateTime.Now.Month - this.DtCreated.Month;
            if(months > 2) {
                this.Nuevo = false;
            }
            else {
                this.Nuevo = true;
            }
        }
    }
}
