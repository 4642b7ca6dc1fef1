/*
 * Runs queued instrument operations on a worker thread. It dequeues from SharedData until the
 * queue is empty, performs each operation against the Analyst acquisition object or the remote
 * logger, and writes connection flags, instrument details and status back. A failed operation
 * stores its message under the operation's number, sets ACQ_ERROR and is reported to a connected
 * remote server, and then the loop moves on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Qualevex.Component;
using Qualevex.RemoteInterfaceFactory;
using static Qualevex.BTIF.IMassSpec_ENUMS;
using static RFAAOS.RFAAOS;

namespace RFAAOS
{
    public class AAOTaskThread
    {
        private SharedData _sharedData;
        private Dictionary<int, string> _errorMsgs;
        private Thread _thread;
        private Analyst.Acquisition _analyst = new Analyst.Acquisition();

        public AAOTaskThread(SharedData sharedData, Dictionary<int, string> errorMsgs)
        {
            _sharedData = sharedData;
            _errorMsgs = errorMsgs;
        }

        public bool IsActive()
        {
            return _thread != null && _thread.IsAlive;
        }

        public void Start()
        {
            (_thread = new Thread(run_operations)).Start();
        }

        private void run_operations()
        {
            OPERATIONS op;
            // The thread ends as soon as a dequeue finds nothing, so operations added afterwards
            // wait for the next Start.
            while (_sharedData.Operations.TryDequeue(out op))
            {
                try
                {
                    do_operation(op, _sharedData);
                }
                catch (Exception e)
                {
                    _errorMsgs[(int)op] = e.Message;
                    _sharedData.AcquisitionStatus = ACQSTATUS.ACQ_ERROR;
                    // A failure while reporting is swallowed so that the remaining queued
                    // operations still run.
                    try
                    {
                        if (_sharedData.ConnectedRemServer)
                            _sharedData.RapidFire.log_msg("RFAAOS:" + op + " failed : " + e.Message, 0);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void do_operation(OPERATIONS op, SharedData sd)
        {
            switch (op)
            {
                case OPERATIONS.ConnectRemServer:
                    // Activator.GetObject creates a proxy without contacting the server, so this
                    // log call is the first network use. If it throws, RapidFire and the flag are
                    // left unchanged.
                    IComponent rapidFire = new RemoteInterfaceFactory().get_interface<IComponent>(sd.IPAddr, sd.Port, "RapidFire");
                    rapidFire.log_msg("RFAAOS:connected", 0);
                    sd.RapidFire = rapidFire;
                    sd.ConnectedRemServer = true;
                    break;
                case OPERATIONS.ConnectMassSpec:
                    _analyst.Connect();
                    sd.InstrumentName = _analyst.InstrumentName;
                    sd.AnalystVersion = _analyst.Version;
                    sd.ConnectedMS = true;
                    break;
                case OPERATIONS.Equilibrate:
                    _analyst.Equilibrate(sd.EquilibrateMethod, sd.EquilibrateTimeout);
                    break;
                case OPERATIONS.StartAcq:
                    _analyst.Acquire(sd.ProjectName, sd.BatchID, sd.SeqParams.SequenceID, sd.SeqParams.Method);
                    sd.AcquisitionStatus = ACQSTATUS.ACQ_ACQUIRING;
                    break;
                case OPERATIONS.StopAcq:
                    _analyst.Stop();
                    sd.AcquisitionStatus = ACQSTATUS.ACQ_IDLE;
                    break;
                case OPERATIONS.Standby:
                    _analyst.Standby();
                    sd.AcquisitionStatus = ACQSTATUS.ACQ_STANDBY;
                    break;
                case OPERATIONS.WriteXIC:
                    // Reads DataDirectory\ProjectName\Data\SequenceID.wiff and writes one "t,x,y"
                    // line per point, where t is the transition index and x, y is the pair at 2i
                    // and 2i+1. For example, transition 0 with Points {1,10,2,20} gives "0,1,10"
                    // and "0,2,20".
                    File.WriteAllLines(sd.XicName, ReadXIC(sd.DataDirectory + "\\" + sd.ProjectName + "\\Data\\" + sd.SeqParams.SequenceID + ".wiff", 1)
                        .SelectMany((x, t) => Enumerable.Range(0, x.Count).Select(i => t + "," + x.Points[2 * i] + "," + x.Points[2 * i + 1])));
                    break;
                case OPERATIONS.Disconnect:
                    sd.RapidFire = null;
                    sd.ConnectedRemServer = sd.ConnectedMS = false;
                    break;
            }
        }
    }
}
