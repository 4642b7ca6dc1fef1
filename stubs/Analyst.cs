// Stand-in for Analyst's acquisition: it prints each request.
using System;

namespace Analyst
{
    public class Acquisition
    {
        public string InstrumentName = "Stand-in MS", Version = "0.0";

        public void Connect()
        {
            Console.WriteLine("connect");
        }

        public void Equilibrate(string method, double timeout)
        {
            Console.WriteLine("equilibrate " + method + " within " + timeout);
        }

        public void Acquire(string project, string batch, string sequence, string method)
        {
            Console.WriteLine("acquire " + project + " " + batch + " " + sequence + " " + method);
        }

        public void Stop()
        {
            Console.WriteLine("stop");
        }

        public void Standby()
        {
            Console.WriteLine("standby");
        }
    }
}
