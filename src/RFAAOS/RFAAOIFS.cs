/*
 * Pairs an RFAAOS instance with the name that init_iserver publishes it under.
 */
using Qualevex.Component;

namespace RFAAOS
{
    public class RFAAOIFS : InterfaceServer
    {
        public RFAAOIFS(string name, RFAAOS aao)
        {
            Name = name;
            Target = aao;
        }
    }
}
