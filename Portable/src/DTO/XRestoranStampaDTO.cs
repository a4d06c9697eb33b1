/*
 * Holds four string fields and a list of item lines, with no logic.
 */
using System.Collections.Generic;

namespace Portable.DTO
{
    public class XRestoranStampaDTO
    {
        public string ImePrintera;
        public string ImeKonobara;
        public string Sto;
        public string BrojTure;
        /// <summary>
        /// Stays null until a caller assigns it.
        /// </summary>
        public List<XRestoranStavkaStampaDTO> ListaStavki;
    }
}
