/*
 * Fields of one report entry from the API, read into listaPrimaoca by Deserialize.
 */
namespace GetIzvestajiMailPluginLib.API.DTO
{
    public class GetIzvestajiMailDTO
    {
        public string id_izv;
        public string naziv_izv;
        public string putanja;
        public string primalac;
        public string email;
        public string body;
    }
}
