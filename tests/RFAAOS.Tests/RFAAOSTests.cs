/*
 * Starts one RFAAOS on a background thread with a temporary config and data file. It publishes the
 * test class itself as "RapidFire" so that service log messages land in _log, and captures console
 * output to see what the Analyst acquisition object printed. Since requests run later on a worker,
 * checks poll with Until.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using Qualevex.BTIF;
using Qualevex.Component;
using Xunit;

namespace RFAAOS.Tests
{
    public class RFAAOSTests : MarshalByRefObject, IComponent
    {
        static string _dir = Path.GetTempPath() + Guid.NewGuid(), _log = "";
        static StringWriter _out = new StringWriter();
        /// <summary>
        /// The static initializer runs Start once, so every test shares one service, one port and
        /// one temp directory.
        /// </summary>
        static IRFAAO _aao = Start();
        int i;

        static IRFAAO Start()
        {
            string cfg = _dir + "/c", data = _dir + "/Test-07-07-09/Data";
            Directory.CreateDirectory(data);
            // GetWiffFileObject reads each line as one transition of x y pairs: "1 10 2 20" holds
            // two points and "1 5" holds one.
            File.WriteAllText(data + "/Sequence4.wiff", "1 10 2 20\n1 5");
            File.WriteAllText(cfg, "ISERVER_PORT=9123\nEQUILIBRATE_METHOD=E\nEQUILIBRATE_TIMEOUT=30.6\nSTARTACQ_TIMEOUT=2.5\nBASE_DATA_DIR=" + _dir);
            Console.SetOut(_out);
            new Thread(() => new RFAAOS("RFAAOS", null, cfg)) { IsBackground = true }.Start();
            RemotingServices.Marshal(new RFAAOSTests(), "RapidFire");
            Until(() => _out.ToString().Contains("started iserver"));
            return (IRFAAO)Activator.GetObject(typeof(IRFAAO), "tcp://127.0.0.1:9123/RFAAOS");
        }

        /// <summary>
        /// An exception counts as not yet done, such as when reading a file that has not been
        /// written yet; after 5000 ms the assert fails.
        /// </summary>
        static void Until(Func<bool> done) => Assert.True(SpinWait.SpinUntil(() => { try { return done(); } catch { return false; } }, 5000));

        public int log_msg(string str, int msg_level)
        {
            lock (_out)
                _log += str;
            return 0;
        }

        /// <summary>
        /// When the call returns 0, the sum is the ACQSTATUS number: 0 idle, 1 acquiring, 2
        /// standby, 3 error.
        /// </summary>
        int Status() => _aao.get_acq_status(out i) + i;

        /// <summary>
        /// When both calls return 0, bit 0 is the remote server and bit 1 the mass spec: 3 means
        /// both, 1 means only the server, 0 means neither.
        /// </summary>
        int Connected() => _aao.is_connected_rem_server(out i) + i + 2 * (_aao.is_connected_mass_spec(out i) + i);

        void Connect()
        {
            _aao.connect_rem_server("127.0.0.1", 9123);
            Until(() => Connected() % 2 == 1);
        }

        [Fact]
        public void Start_RefusesBadConfig()
        {
            Assert.Throws<Exception>(() => new RFAAOS("X", null, _dir + "/none"));
            Assert.Throws<Exception>(() => new RFAAOS("X", null, _dir + "/Test-07-07-09/Data/Sequence4.wiff"));
        }

        [Fact]
        public void ConnectMassSpec_GivesAnalystInfoTillDisconnect()
        {
            string name, version;
            Connect();
            Assert.Throws<Exception>(() => _aao.connect_mass_spec("127.0.0.1", 1));
            _aao.connect_mass_spec("127.0.0.1", 9123);
            Until(() => Connected() == 3);
            _aao.get_instrument_name(out name);
            _aao.GetAnalystVersion(out version);
            Assert.Equal("Stand-in MS0.0", name + version);
            _aao.disconnect();
            Until(() => Connected() == 0);
        }

        [Fact]
        public void AnalystRequests_StatusFollows()
        {
            _aao.max_equilibrate_time(out i);
            Assert.Equal(31, i);
            _aao.equilibrate();
            Until(() => _out.ToString().Contains("equilibrate E within 30.6"));
            double delay;
            _aao.set_project("P");
            _aao.set_sample("B", "S", "M");
            _aao.start_acq(out delay);
            Assert.Equal(2.5, delay);
            Until(() => Status() == 1 && _out.ToString().Contains("acquire P B S M"));
            _aao.stop_acq();
            Until(() => Status() == 0);
            _aao.standby();
            Until(() => Status() == 2);
            _aao.disconnect();
            // Nothing listens on port 1, so the queued connect fails, giving status 3 while both
            // flags stay cleared.
            _aao.connect_rem_server("127.0.0.1", 1);
            Until(() => Status() == 3 && Connected() == 0);
        }

        [Fact]
        public void WriteXICData_WritesPoints()
        {
            Connect();
            _aao.set_project("Test-07-07-09");
            _aao.set_sample("B", "Sequence4", "W");
            Assert.Contains("RFAAOS:set_sample method is W", _log);
            _aao.WriteXICData(_dir + "/x");
            Until(() => File.ReadAllText(_dir + "/x") == "0,1,10\n0,2,20\n1,1,5\n");
            _aao.set_sample("B", "Nope", "M");
            _aao.WriteXICData(_dir + "/y");
            // No Nope.wiff exists, so WriteXIC fails and its error reaches _log through this
            // object.
            Until(() => Status() == 3 && _log.Contains("WriteXIC failed"));
        }

        [Fact]
        public void TestReadXIC_LogsCounts()
        {
            new RFAAOS().TestReadXIC(_dir);
            Assert.Matches("(?s)TRANSITIONS = 2.*Found 2 .*Count = 2.*Count = 1", _out.ToString());
        }
    }
}
