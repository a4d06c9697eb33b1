/*
 * Parameters object whose app_option starts as an empty string.
 */
namespace InfoAPILib
{
    public class InfoAPIParamsUniversal : InfoAPIParams
    {
        public InfoAPIParamsUniversal() : base ()
        {
            this.app_option = "";
        }
    }
}
