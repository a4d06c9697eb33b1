/*
 * Carries five strings per entry that InfoAPI.GetIzvestajiMail fills from the 'izvestaji' table
 * and prints.
 */
using Newtonsoft.Json;

namespace PluginsLib.Classes.API.DTO
{
    public class GetIzvestajiMailDTO
    {
        public string id_izv;
        public string naziv_izv;
        public string putanja;
        public string primalac;
        public string email;
    }
}
