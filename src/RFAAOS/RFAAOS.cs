/*
 * Accepts remote control calls for a mass spectrometer; most calls store their arguments in a
 * shared data object and queue an operation code instead of doing the work themselves. The
 * constructor loads configuration into that shared data, starts the interface server, builds the
 * task thread over the same shared data and error map, marks the component executing and calls
 * run. On each pass, task_loop starts the task thread if it is inactive and the queue holds an
 * operation. Status queries read the shared data directly, and a static helper reads
 * per-transition XIC curves from a wiff file.
 */
using System;
using System.Collections.Generic;

using Interop = ExploreDataObjects;
using Time = Qualevex.Utilities;

using Qualevex.Component;
using Qualevex.BTIF;
using Qualevex.RemoteInterfaceFactory;
using System.Threading;

namespace RFAAOS
{
    public class RFAAOS : Component, IRFAAO
    {
        /// <summary>
        /// Handed by reference to the task thread in the constructor; nothing in this class adds
        /// entries.
        /// </summary>
        private Dictionary<int, string> ErrorMsgs = new Dictionary<int, string>();
        /// <summary>
        /// Codes queued by the interface methods; each underlying value is set explicitly.
        /// </summary>
        public enum OPERATIONS
        {
            NOOP = 0,
            ConnectRemServer = 1,
            ConnectMassSpec = 2,
            StartAcq = 3,
            StopAcq = 4,
            Standby = 5,
            Equilibrate = 6,
            Update = 7,
            WriteXIC = 8,
            Disconnect = 9
        }

        private SharedData _sharedData = new SharedData();

        /// <summary>
        /// Assigned only by the three-argument constructor.
        /// </summary>
        private AAOTaskThread _taskThread;

        private RemoteInterfaceFactory rfClient;

        private Time.Timer _timer = new Time.Timer();
        public RFAAOS()
        {
        }

        public RFAAOS(string name, string logname, string cfgname) : base(name, logname, cfgname)
        {
            int success = 0;
            // Any of the four required keys missing makes load_config set success to -1, so
            // construction aborts here.
            load_config(cfgname, out success);
            if (success != 0)
                throw new Exception("RFAAOS Constructor -- Failed to load config file " + cfgname);

            init_iserver(new RFAAOIFS(_name, this));
            log_msg("RFAAOS constructor started iserver using interface name = " + _name);
            // Must exist before run starts calling task_loop, which queries this thread.
            _taskThread = new AAOTaskThread(_sharedData, ErrorMsgs);
            if (!initialize())
                throw new Exception("Failed to initialize");
            _state = IComponent_ENUMS.COMPONENT_STATE.S_EXECUTING;

            run();
        }

        /// <summary>
        /// Appends a fixed relative path to projPath; any exception from the read is logged, not
        /// rethrown.
        /// </summary>
        public void TestReadXIC(string projPath)
        {
            string wiffFile = projPath + "\\Test-07-07-09\\Data\\Sequence4.wiff";

            int exptNum = 1;

            try
            {
                List<Interop.XYData> xicList = ReadXIC(wiffFile, exptNum);

                log_msg("NUMBER OF TRANSITIONS = " + xicList.Count);
                log_msg("Found " + xicList.Count + " transitions");

                foreach (Interop.XYData x in xicList)
                {
                    log_msg("XYData x.Count = " + x.Count);
                }
            }
            catch (Exception e)
            {
                log_msg("TestReadXIC() failed : " + e.Message);
            }
        }

        /// <summary>
        /// Opens the wiff file, takes the experiment's mass range count as the number of
        /// transitions and extracts one XIC per transition over the full cycle range. For example,
        /// MassRangesCount 3 gives indices 0, 1 and 2 and a three-entry list; a count of 0 returns
        /// an empty list.
        /// </summary>
        public static List<Interop.XYData> ReadXIC(string wiffFile, int exptNum)
        {
            Interop.FMANWiffFileControl wfc = new Interop.FMANWiffFileControl();

            Interop.FMANChromData oneSingleIonXIC = new Interop.FMANChromData();
            oneSingleIonXIC.WiffFileName = wiffFile;
            Interop.IFMANWiffFile mWFObj = wfc.GetWiffFileObject(wiffFile, 1);
            MSMethodSvrLib.IExperiment mExpObj = (MSMethodSvrLib.IExperiment)mWFObj.GetExperimentObject(exptNum, 0, 0);
            int lastTransition = mExpObj.MassRangesCount - 1;

            List<Interop.XYData> xicList = new List<Interop.XYData>();

            for (short iTransitionIndex = 0; iTransitionIndex <= lastTransition; iTransitionIndex++)
            {
                double scanTime = 0;
                // Queried again on every pass; the arguments do not change, so each transition
                // uses the same cycle range.
                int maxScanTime = mWFObj.GetActualNumberOfCycles(exptNum, 0);
                int retVal = 0;
                mWFObj.GetOneSingleIonXIC(exptNum, 0, 0, 0, maxScanTime, iTransitionIndex, scanTime, oneSingleIonXIC, out retVal);

                Interop.XYData xydata = new Interop.XYData();
                // A new XYData is created for each transition before being filled from the reused
                // chromatogram object.
                oneSingleIonXIC.GetXYDataObject(ref xydata);
                xicList.Add(xydata);
            }

            oneSingleIonXIC = null;
            mWFObj.CloseWiffFile();
            return xicList;
        }

        public RemoteInterfaceFactory RFClient
        {
            get
            {
                return rfClient;
            }
            set
            {
                rfClient = value;
            }
        }

        /// <summary>
        /// Resets acquisition to idle; always reports success.
        /// </summary>
        protected override bool initialize()
        {
            _sharedData.AcquisitionStatus = IMassSpec_ENUMS.ACQSTATUS.ACQ_IDLE;
            return true;
        }

        /// <summary>
        /// Returns 0 without reading any keys if the base load fails. Otherwise it tries all four
        /// keys and collects the missing names. For example, missing EQUILIBRATE_TIMEOUT and
        /// BASE_DATA_DIR gives "Missing cfg vals :  EQUILIBRATE_TIMEOUT BASE_DATA_DIR" and success
        /// -1. The return value is always 0.
        /// </summary>
        public override int load_config(string path, out int success)
        {
            base.load_config(path, out success);
            if (success != 0) return 0;
            string str = null;
            double d = 0;
            string failedToLoad = "";
            try
            {
                string cfgParam = "EQUILIBRATE_METHOD";
                if (_cfg_file.GetConfigVal(cfgParam, ref str))
                    _sharedData.EquilibrateMethod = str;
                else
                    failedToLoad += " " + cfgParam;

                cfgParam = "EQUILIBRATE_TIMEOUT";
                if (_cfg_file.GetConfigVal(cfgParam, ref d))
                    _sharedData.EquilibrateTimeout = d;
                else
                    failedToLoad += " " + cfgParam;

                cfgParam = "STARTACQ_TIMEOUT";
                if (_cfg_file.GetConfigVal(cfgParam, ref d))
                    _sharedData.StartAcqTimeout = d;
                else
                    failedToLoad += " " + cfgParam;
                cfgParam = "BASE_DATA_DIR";
                if (_cfg_file.GetConfigVal(cfgParam, ref str))
                    _sharedData.DataDirectory = str;
                else
                    failedToLoad += " " + cfgParam;

                if (failedToLoad != "")
                    throw new Exception("Missing cfg vals : " + failedToLoad);
            }
            catch (Exception e)
            {
                log_msg("load_config() failed : " + e.Message);
                success = -1;
            }
            return 0;
        }

        protected override void task_loop()
        {
            // Starts the thread only if it is idle and work is queued, so queued operations wait
            // until the current run ends.
            if ((!_taskThread.IsActive()) && (!_sharedData.OperationQueueEmpty()))
                _taskThread.Start();
        }

        public override int log_msg(string str, int msg_level)
        {
            // Copies the message, prefixed, to the RapidFire logger at level 0 when it is within
            // the log level and that logger is set; base logging always happens.
            if ((msg_level <= (int)_log_level) && (_sharedData.RapidFire != null))
                _sharedData.RapidFire.log_msg("RFAAOS:" + str, 0);

            return base.log_msg(str, msg_level);
        }

        /* IRFAAO Methods */
        public int connect_rem_server(string ipaddr, int port)
        {
            // Address is stored before the operation is queued so the task thread finds it when it
            // runs.
            _sharedData.IPAddr = ipaddr;
            _sharedData.Port = port;
            _sharedData.AddOperation(OPERATIONS.ConnectRemServer);
            return 0;
        }

        public int connect_mass_spec(string ipaddr, int port)
        {
            // Only an address and port equal to the ones stored by connect_rem_server are
            // accepted; anything else throws.
            if ((ipaddr == _sharedData.IPAddr) && (port == _sharedData.Port))
            {
                _sharedData.AddOperation(OPERATIONS.ConnectMassSpec);
            }
            else
                throw new Exception("connect_mass_spec: ip and port do not match Shared Data");
            return 0;
        }
        public int disconnect()
        {
            _sharedData.AddOperation(OPERATIONS.Disconnect);
            return 0;
        }

        public int is_connected_rem_server(out int success)
        {
            // Reports the flag as 1 or 0 through the out parameter; the return code is always 0.
            success = (_sharedData.ConnectedRemServer) ? 1 : 0;
            return 0;
        }

        public int is_connected_mass_spec(out int success)
        {
            success = (_sharedData.ConnectedMS) ? 1 : 0;
            return 0;
        }

        public int set_project(string project_name)
        {
            _sharedData.ProjectName = project_name;
            return 0;
        }

        public int equilibrate()
        {
            _sharedData.AddOperation(OPERATIONS.Equilibrate);
            return 0;
        }

        public int max_equilibrate_time(out int sec)
        {
            // Math.Round rounds halves to even, so a 12.5 second timeout reports 12.
            sec = (int)Math.Round(_sharedData.EquilibrateTimeout);
            return 0;
        }

        public int start_acq(out double delay)
        {
            // The reported delay is the configured STARTACQ_TIMEOUT, returned before the queued
            // start has run.
            delay = _sharedData.StartAcqTimeout;
            _sharedData.AddOperation(OPERATIONS.StartAcq);
            return 0;
        }

        public int stop_acq()
        {
            _sharedData.AddOperation(OPERATIONS.StopAcq);
            return 0;
        }

        public int get_instrument_name(out string name)
        {
            name = _sharedData.InstrumentName;
            return 0;
        }

        public int get_acq_status(out int status)
        {
            // Exposes the enum's underlying integer value.
            status = (int)_sharedData.AcquisitionStatus;
            return 0;
        }

        public int standby()
        {
            _sharedData.AddOperation(OPERATIONS.Standby);
            log_msg(" got standby req");
            return 0;
        }

        /// <summary>
        /// Queues nothing; it only stores batch and sequence details for operations queued later.
        /// </summary>
        public int set_sample(string batch_id, string seq_name, string method)
        {
            SharedData.SequenceMethodParams seqdata = new SharedData.SequenceMethodParams();
            seqdata.SequenceID = seq_name;
            seqdata.Method = method;
            _sharedData.BatchID = batch_id;
            _sharedData.SeqParams = seqdata;

            log_msg("set_sample method is " + method);
            return 0;
        }
        public int WriteXICData(string file_name)
        {
            // File name is stored before WriteXIC is queued so the task thread sees it.
            _sharedData.XicName = file_name;
            _sharedData.AddOperation(OPERATIONS.WriteXIC);
            log_msg(" got xic data req");
            return 0;
        }

        public int GetAnalystVersion(out string aver)
        {
            aver = _sharedData.AnalystVersion;
            return 0;
        }
    }
}
