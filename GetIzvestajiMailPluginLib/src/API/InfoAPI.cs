/*
 * Fetches report recipient rows and runs a connectivity test against a remote API through
 * InfoAPIHandler. Both public methods build a fresh handler from LoginData, register a class
 * factory for their function, call CallAPI once and then read the response's error state.
 * GetIzvestajiMail turns a failed or missing response into an exception, while InfoAPITest returns
 * the state as text. The handler and params fields are shared by both methods and replaced on each
 * call.
 */
using GetIzvestajiMailPluginLib.API.DTO;
using GetIzvestajiMailPluginLib.API.Functions.GetIzvestajiMail;
using GetIzvestajiMailPluginLib.API.Functions.InfoTest;
using InfoAPILib;
using PluginsLib.Settings;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GetIzvestajiMailPluginLib.API
{
    /// <summary>
    /// Thin wrapper around InfoAPIHandler; LoginData must be set before any call.
    /// </summary>
    public class InfoAPI
    {
        /// <summary>
        /// Holds only the handler of the most recent call; each method overwrites it.
        /// </summary>
        private InfoAPIHandler APIHandler;
        private InfoAPIParams APIParams;
        public LoginSettings LoginData;

        public InfoAPI() { }

        /// <summary>
        /// Returns the report rows, or throws when the call gives no response or a state other than
        /// "ok"; ErrorState is set in every case.
        /// </summary>
        public List<GetIzvestajiMailDTO> GetIzvestajiMail(out string ErrorState)
        {
            InfoAPIParamsGetIzvestajiMail func_params = new InfoAPIParamsGetIzvestajiMail();

            // A new handler is built per call, so changes to LoginData between calls take effect
            // on the next call; a null LoginData throws NullReferenceException here.
            APIHandler = new InfoAPIHandler();
            APIHandler.username = LoginData.username;
            APIHandler.password = LoginData.password;
            APIHandler.APIServerURL = LoginData.URL;
            APIHandler.client_id = LoginData.client_id;
            APIHandler.client_pk = LoginData.client_pk;
            APIHandler.client_version = LoginData.client_version;
            APIHandler.SerializeIdented = LoginData.SerializeIdented;
            APIParams = func_params;


            // The factory lets the handler create this function's params and result types by class
            // name.
            APIHandler.InfoAPIClassFactories.Add(new GetIzvestajiMailClassFactory());

            InfoAPIResultGetIzvestajiMail result = new InfoAPIResultGetIzvestajiMail();
            InfoAPIResponse response = null;

            response = APIHandler.CallAPI(APIParams);

            List<GetIzvestajiMailDTO> listaPrimaoca = null;

            if(response != null)
            {
                ErrorState = response.error_state;

                if (response.error_state == InfoAPIResponse.ERROR_STATE_OK)
                {
                    // The cast throws InvalidCastException if Result is of any other type.
                    result = ((InfoAPIResultGetIzvestajiMail)response.Result);
                    listaPrimaoca = new List<GetIzvestajiMailDTO>();
                    // Rows are read from the "izvestaji" table of the result.
                    result.ReadTable("izvestaji", listaPrimaoca);
                    foreach(GetIzvestajiMailDTO dto in listaPrimaoca)
                    {
                        // Each recipient is written to the console as "primalac : email"; the list
                        // itself is not changed.
                        Console.WriteLine(dto.primalac + " : " + dto.email);
                    }
                }
                else
                {
                    // ErrorState is an out parameter, so the appended message is already in the
                    // caller's variable when the exception below is thrown.
                    ErrorState += "\r\n" + response.error_message;
                    throw new Exception("Greska:\r\n" + response.error_state + "\r\n" + response.error_message);
                }
            }
            else
			{
                ErrorState = "API FUNKCIJA NIJE POZVANA";
                throw new Exception("Api funkcija nije pozvana");
            }
            // Only the ok path gets here, so the list is never null, though it may be empty.
            return listaPrimaoca;
        }

        public string InfoAPITest()
        {
            InfoAPIParams func_params = new InfoAPILib.InfoAPIParamsINFO();

            APIHandler = new InfoAPIHandler();
            APIHandler.username = LoginData.username;
            APIHandler.password = LoginData.password;
            APIHandler.APIServerURL = LoginData.URL;
            APIHandler.client_id = LoginData.client_id;
            APIHandler.client_pk = LoginData.client_pk;
            APIHandler.client_version = LoginData.client_version;
            APIHandler.SerializeIdented = LoginData.SerializeIdented;
            // Only this test call sets a result format; GetIzvestajiMail does not.
            func_params.result_database_format = "sqlite";
            APIParams = func_params;
            APIHandler.InfoAPIClassFactories.Add(new Functions.InfoTest.INFOClassFactory());

            InfoAPIResponse response = null;

            response = APIHandler.CallAPI(APIParams);
            if (response == null)
                return "API FUNKCIJA NIJE POZVANA";

            // Error states do not throw here; state and message are joined by one space.
            return response.error_state + " " + response.error_message;
        }
    }
}
