/*
 * Holds one item line: three strings and a decimal quantity.
 */
namespace Portable.DTO
{
    public class XRestoranStavkaStampaDTO
    {
        public string Sifra;
        public decimal Kolicina;
        public string Naziv;
        public string Opis;
    }
}
