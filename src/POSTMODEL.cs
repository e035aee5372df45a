/*
 * Envelope with format and timestamp strings plus a data payload of any type.
 */
using System;
namespace TelneNor
{
    public class POSTMODEL
    {
        public POSTMODEL()
        {

        }
        public string format { get; set; }
        public string timestamp { get; set; }
        public Object data { get; set; }
    }
}
