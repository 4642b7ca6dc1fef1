/*
 * Provides the base for remotable services: ConfigFile turns key=value lines into lookups, and
 * Component adds logging, a polling loop and publication over TCP remoting. load_config must run
 * before init_iserver, because init_iserver reads ISERVER_PORT from the loaded file, registers a
 * TCP channel on that port and publishes the target under its name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

namespace Qualevex.Component
{
    public interface IComponent
    {
        int log_msg(string str, int msg_level);
    }

    public class IComponent_ENUMS
    {
        public enum COMPONENT_STATE { S_EXECUTING = 1 }
    }

    public class ConfigFile
    {
        private Dictionary<string, string> _vals;

        public ConfigFile(string path)
        {
            // Only lines with exactly one '=' are kept, so "A=b=c" and blank lines drop out. Keys
            // and values are trimmed, a repeated key makes ToDictionary throw, and a missing file
            // throws from ReadAllLines.
            _vals = File.ReadAllLines(path).Select(l => l.Split('=')).Where(kv => kv.Length == 2).ToDictionary(kv => kv[0].Trim(), kv => kv[1].Trim());
        }

        public bool GetConfigVal(string key, ref string val)
        {
            return _vals.TryGetValue(key, out val);
        }

        public bool GetConfigVal(string key, ref double val)
        {
            string str = null;
            // A missing key leaves val unchanged because of the short circuit, while a present but
            // unparsable value sets val to 0 and returns false.
            return GetConfigVal(key, ref str) && double.TryParse(str, out val);
        }
    }

    public class InterfaceServer
    {
        public string Name;
        public MarshalByRefObject Target;
    }

    public abstract class Component : MarshalByRefObject, IComponent
    {
        private string _logname;
        protected string _name;
        protected IComponent_ENUMS.COMPONENT_STATE _state;
        protected int _log_level;
        protected ConfigFile _cfg_file;

        public Component()
        {
        }

        public Component(string name, string logname, string cfgname)
        {
            _name = name;
            _logname = logname;
        }

        public override object InitializeLifetimeService()
        {
            // A null lease keeps the published object alive for the process lifetime instead of
            // letting it expire while idle.
            return null;
        }

        public virtual int load_config(string path, out int success)
        {
            success = 0;
            try
            {
                _cfg_file = new ConfigFile(path);
            }
            catch (Exception e)
            {
                log_msg("load_config() failed : " + e.Message);
                success = -1;
            }
            return 0;
        }

        protected void init_iserver(InterfaceServer iserver)
        {
            string port = null;
            _cfg_file.GetConfigVal("ISERVER_PORT", ref port);
            // Without ISERVER_PORT the port string stays null and int.Parse throws.
            ChannelServices.RegisterChannel(new TcpChannel(int.Parse(port)), false);
            RemotingServices.Marshal(iserver.Target, iserver.Name);
        }

        protected abstract bool initialize();

        protected virtual void task_loop()
        {
        }

        public void run()
        {
            // _state starts at 0, not S_EXECUTING (1), so the loop exits at once unless a subclass
            // sets the state first.
            while (_state == IComponent_ENUMS.COMPONENT_STATE.S_EXECUTING)
            {
                task_loop();
                Thread.Sleep(10);
            }
        }

        public virtual int log_msg(string str, int msg_level)
        {
            string line = DateTime.Now + " " + _name + ": " + str;
            lock (this)
            {
                Console.WriteLine(line);
                if (_logname != null)
                    File.AppendAllText(_logname, line + Environment.NewLine);
            }
            return 0;
        }

        public int log_msg(string str)
        {
            return log_msg(str, 0);
        }
    }
}
