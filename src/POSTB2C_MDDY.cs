/*
 * Plain holder for three string values, with an empty explicit constructor.
 */
namespace TelneNor
{
    public class POSTB2C_MDDY
    {
        public POSTB2C_MDDY()
        {

        }
        public string MDID { get; set; }
        public string MDMC { get; set; }
        public string CHANNEL_STOREID { get; set; }
    }
}
