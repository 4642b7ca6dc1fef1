/*
 * Holds the state that the remote-facing service and AAOTaskThread exchange: a concurrent FIFO of
 * pending operations, the inputs those operations read, and the results and status they write
 * back.
 */
using System.Collections.Concurrent;
using Qualevex.BTIF;
using Qualevex.Component;

namespace RFAAOS
{
    public class SharedData
    {
        public class SequenceMethodParams
        {
            public string SequenceID, Method;
        }

        public ConcurrentQueue<RFAAOS.OPERATIONS> Operations = new ConcurrentQueue<RFAAOS.OPERATIONS>();
        public IMassSpec_ENUMS.ACQSTATUS AcquisitionStatus;
        public IComponent RapidFire;
        public bool ConnectedRemServer, ConnectedMS;
        public string IPAddr, ProjectName, BatchID, XicName, DataDirectory, EquilibrateMethod, InstrumentName, AnalystVersion;
        public int Port;
        public double EquilibrateTimeout, StartAcqTimeout;
        public SequenceMethodParams SeqParams;

        public void AddOperation(RFAAOS.OPERATIONS op)
        {
            Operations.Enqueue(op);
        }

        public bool OperationQueueEmpty()
        {
            // Also true while the last dequeued operation is still running; AAOTaskThread.IsActive
            // distinguishes that case.
            return Operations.IsEmpty;
        }
    }
}
