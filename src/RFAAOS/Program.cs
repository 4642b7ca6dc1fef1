/*
 * Passes the first three command-line arguments to RFAAOS; fewer than three throw
 * IndexOutOfRangeException.
 */
namespace RFAAOS
{
    class Program
    {
        static void Main(string[] args)
        {
            new RFAAOS(args[0], args[1], args[2]);
        }
    }
}
