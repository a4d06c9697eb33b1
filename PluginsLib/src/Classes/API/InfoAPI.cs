/*
 * Wraps two calls to the Info API server. Each public method builds a fresh InfoAPIHandler from
 * LoginData, registers the factory for its function, sends a params object through CallAPI and
 * turns the response into a return value. The handler and params live in fields and are replaced
 * on every call. LoginData must be assigned first, or reading its fields throws
 * NullReferenceException.
 */
using Newtonsoft.Json;
using PluginsLib.Classes.API.DTO;
using PluginsLib.Classes.API.Functions.GetIzvestajiMail;
using InfoAPILib;
using PluginsLib.Settings;
using PluginsLib.Classes.API.Functions.InfoTest;
using System.Collections.Generic;

namespace PluginsLib.Classes.API
{
    public class InfoAPI
    {

        private InfoAPIHandler APIHandler;
        private InfoAPIParams APIParams;

        public LoginSettings LoginData;

        public InfoAPI() { 
        
        }
        /// <summary>
        /// Returns the list only when the server answers with ERROR_STATE_OK; for a null response
        /// or any other state it sets ErrorState and then throws, so a null list is never returned.
        /// </summary>
        public List<GetIzvestajiMailDTO> GetIzvestajiMail(out string ErrorState)
        {
            InfoAPIParamsGetIzvestajiMail AParams = new InfoAPIParamsGetIzvestajiMail();

            APIHandler = new InfoAPIHandler();
            APIHandler.username = LoginData.username;
            APIHandler.password = LoginData.password;
            APIHandler.APIServerURL = LoginData.URL;
            APIHandler.client_id = LoginData.client_id;
            APIHandler.client_pk = LoginData.client_pk;
            APIHandler.client_version = LoginData.client_version;
            APIHandler.SerializeIdented = LoginData.SerializeIdented;

            this.APIParams = AParams;

            // Registers the factory that creates the params and result classes under their
            // GETIZVESTAJIMAIL names.
            APIHandler.InfoAPIClassFactories.Add(new GetIzvestajiMailClassFactory());

            InfoAPIResponse response = null;

            response = APIHandler.CallAPI(this.APIParams);
            List<GetIzvestajiMailDTO> ListaPrimaoca = null;
            if (response != null)
            {
                ErrorState = response.error_state;
                if (response.error_state == InfoAPIResponse.ERROR_STATE_OK)
                {
                    // Throws InvalidCastException if Result is not this type, which relies on the
                    // factory registered above.
                    InfoAPIResultGetIzvestajiMail Rezultat = (InfoAPIResultGetIzvestajiMail)response.Result;
                    ListaPrimaoca = new List<GetIzvestajiMailDTO>();
                    // ReadTable gets the table name 'izvestaji' and the empty list; each entry the
                    // list holds afterwards is printed as 'primalac : email'.
                    Rezultat.ReadTable("izvestaji", ListaPrimaoca);
                    foreach (GetIzvestajiMailDTO primalac in ListaPrimaoca) { 
                        System.Console.WriteLine(primalac.primalac + " : " + primalac.email);
                    }

                }
                else
                {
                    // Appends the message on a new line, e.g. state X with message Y leaves
                    // ErrorState as 'X\r\nY' before the exception is thrown.
                    ErrorState += "\r\n" + response.error_message;
                    throw new System.Exception("Greska:\r\n" + response.error_state + "\r\n" + response.error_message);
                }
            }
            else
            {
                ErrorState = "API FUNKCIJA NIJE POZVANA";
                throw new System.Exception("Api funkcija nije pozvana");
            }
            return ListaPrimaoca;
        }

        /// <summary>
        /// Sends an INFO request and returns its status and message as one string, or a note that
        /// the call gave no response.
        /// </summary>
        public string InfoAPITest()
        {
            InfoAPILib.InfoAPIParamsINFO aparams = new InfoAPILib.InfoAPIParamsINFO();

            APIHandler = new InfoAPIHandler();
            APIHandler.username = LoginData.username;
            APIHandler.password = LoginData.password;
            APIHandler.APIServerURL = LoginData.URL;
            APIHandler.client_id = LoginData.client_id;
            APIHandler.client_pk = LoginData.client_pk;
            APIHandler.client_version = LoginData.client_version;
            APIHandler.SerializeIdented = LoginData.SerializeIdented;
            // Only the INFO call asks for an sqlite result format; the mail call's params use
            // PLAIN_OBJ.
            aparams.result_database_format = "sqlite";

            this.APIParams = aparams;

            APIHandler.InfoAPIClassFactories.Add(new INFOClassFactory());

            InfoAPIResponse response = null;

            response = APIHandler.CallAPI(this.APIParams);
            if (response == null)
                return "API FUNKCIJA NIJE POZVANA";

            // Unlike GetIzvestajiMail, an error state comes back as text and is not thrown.
            return response.error_state+" "+response.error_message;
        }

    }
}
