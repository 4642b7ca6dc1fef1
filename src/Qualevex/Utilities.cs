/*
 * Declares a Timer class that has no members or behaviour.
 */
namespace Qualevex.Utilities
{
    public class Timer
    {
    }
}
