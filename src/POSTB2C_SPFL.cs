/*
 * Plain holder pairing two string values, with an empty constructor.
 */
namespace TelneNor
{
    public class POSTB2C_SPFL
    {
        public POSTB2C_SPFL()
        { }
        public string SPFL { get; set; }
        public string NAME { get; set; }
    }
}
