/*
 * Declares the service's remote contract and its status values. Every call returns an int and
 * hands any further results back through out parameters.
 */
namespace Qualevex.BTIF
{
    public interface IRFAAO
    {
        int connect_rem_server(string ipaddr, int port);
        int connect_mass_spec(string ipaddr, int port);
        int disconnect();
        int is_connected_rem_server(out int success);
        int is_connected_mass_spec(out int success);
        int set_project(string project_name);
        int equilibrate();
        int max_equilibrate_time(out int sec);
        int start_acq(out double delay);
        int stop_acq();
        int get_instrument_name(out string name);
        int get_acq_status(out int status);
        int standby();
        int set_sample(string batch_id, string seq_name, string method);
        int WriteXICData(string file_name);
        int GetAnalystVersion(out string aver);
    }

    public class IMassSpec_ENUMS
    {
        /// <summary>
        /// Declared order fixes the numbers: ACQ_IDLE 0, ACQ_ACQUIRING 1, ACQ_STANDBY 2, ACQ_ERROR
        /// 3. The tests compare raw status values against these.
        /// </summary>
        public enum ACQSTATUS { ACQ_IDLE, ACQ_ACQUIRING, ACQ_STANDBY, ACQ_ERROR }
    }
}
