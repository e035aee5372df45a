/*
 * Carries the identifier of one order as a single public field.
 */
namespace TelneNor
{
    public class MTOrderSure
    {
        public string order_id;

        public MTOrderSure()
        {

        }

    }
}
