/*
 * Names the database passed to BaseCon.GetDataprovider, numbered zero to two.
 */
using System.Data.Common;

namespace TelneNor
{
    public enum DbConnection
    {
        VELNOREL = 0,
        BFPUB = 1,
        BFB2C = 2
    }  
}
