// The program's link to the layout's hardware, whose reports come as events. No command station
// is attached on these machines and no protocol for one is named, so this service stands in for
// one: SetControlState is confirmed by the service itself, which reports the state back at once,
// as a command station would. The simulation is real: one simulated train runs through the given
// track sections and reports their occupancy.
using System.Collections.Generic;
using System.Threading;

namespace SignalBox.IOService
{
    public delegate void TrackStateReportedHandler(string TrackID, int Value);
    public delegate void ControlStateReportedHandler(string ControlID, int Value);
    public delegate void TrainPositionReportedHandler(string TrainID, string TrainName, List<string> Positions);

    public class InterfaceService
    {
        public event TrackStateReportedHandler TrackStateReported;
        public event ControlStateReportedHandler ControlStateReported;
        public event TrainPositionReportedHandler TrainPositionReported;

        private const int SimulationStep = 1000; // milliseconds a section
        private const string TrainID = "1";
        private const string TrainName = "Simulated train";

        private readonly object _simulationLock = new object();
        private Timer _timer;
        private List<string> _sections;   // null while no simulation runs
        private int _position;            // index of the occupied section, -1 before the first step

        /// <summary>
        /// Sends a control state to the layout; the report of that state follows at once.
        /// </summary>
        public void SetControlState(string ControlID, int State)
        {
            if (ControlStateReported != null) ControlStateReported(ControlID, State);
        }

        /// <summary>
        /// Runs one train through the sections in order, a section a step, wrapping at the end. The
        /// reports are posted to the synchronization context of the caller (the UI thread).
        /// </summary>
        public void StartSimulation(List<string> Sections)
        {
            StopSimulation();
            if (Sections.Count == 0)
                return;

            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            List<string> sections = new List<string>(Sections);
            lock (_simulationLock)
            {
                _sections = sections;
                _position = -1;
                _timer = new Timer(tick => context.Post(Step, sections), null, SimulationStep, SimulationStep);
            }
        }

        /// <summary>
        /// Stops the train and reports its section free.
        /// </summary>
        public void StopSimulation()
        {
            lock (_simulationLock)
            {
                if (_sections == null)
                    return;
                _timer.Dispose();
                if (_position >= 0)
                    ReportTrack(_sections[_position], 0);
                _sections = null;
            }
        }

        private void Step(object Sections)
        {
            lock (_simulationLock)
            {
                // A step posted before its simulation was stopped does nothing.
                if (Sections != _sections)
                    return;
                if (_position >= 0)
                    ReportTrack(_sections[_position], 0);
                _position = (_position + 1) % _sections.Count;
                ReportTrack(_sections[_position], 1);
                if (TrainPositionReported != null) TrainPositionReported(TrainID, TrainName, new List<string> { _sections[_position] });
            }
        }

        private void ReportTrack(string TrackID, int Value)
        {
            if (TrackStateReported != null) TrackStateReported(TrackID, Value);
        }
    }
}
