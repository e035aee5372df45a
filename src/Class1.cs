 
/*
 * Declares an empty public class Class1 in the TelneNor namespace.
 */
namespace TelneNor
{
    public class Class1
    {
    }
}
