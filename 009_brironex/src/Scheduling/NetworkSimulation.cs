/*
 * A lazily created singleton simulates network connectivity through IsConnected. Normal mode keeps
 * it connected and the task paused. Every other mode disconnects it, and NetworkSwinging also
 * resumes the task, which flips the flag on each run.
 */
using MilaLio;
using System;

namespace brironex.Scheduling
{
    class NetworkSimulation : AScheduledTask
    {
        private static NetworkSimulation _instance;

        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            private set
            {
                _isConnected = value;
            }
        }

        private bool _isConnected = true;
        internal SimulationSettings CurrentSettings { get; private set; } = new SimulationSettings { Type = SimulationSettings.SimulationType.Normal };

        public static NetworkSimulation Instance { get => _instance ?? (_instance = new NetworkSimulation()); set => _instance = value; }

        private NetworkSimulation() : base(TimeSpan.FromHours(1))
        {
            // The hourly task is started and then paused at once, so it stays idle until a
            // swinging mode is set.
            TryStart();
            Pause();
        }

        internal SimulationSettings SetSimulationMode(SimulationSettings settings)
        {
            SimulationSettings previousSettings = CurrentSettings;
            CurrentSettings = settings;

            IsConnected = CurrentSettings.Type == SimulationSettings.SimulationType.Normal;

            if(CurrentSettings.Type == SimulationSettings.SimulationType.NetworkSwinging)
            {
                // The flag was just set to false, so the first wait is the off phase.
                ExecutionPeriod = CurrentSettings.OffTime;

                Resume();

                return previousSettings;
            }
            else Pause();

            return previousSettings;
        }

        protected override void ScheduledTask(DateTime executionStartedAt)
        {
            if(CurrentSettings.Type == SimulationSettings.SimulationType.NetworkSwinging)
            {
                IsConnected = !IsConnected;

                // Each run sets the next wait from the new state: a run that reconnects waits
                // OnTime, and the next run disconnects and waits OffTime.
                executionPeriod = IsConnected ? CurrentSettings.OnTime : CurrentSettings.OffTime;
            }
        }
    }
}
