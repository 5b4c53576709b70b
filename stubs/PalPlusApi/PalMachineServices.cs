// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using Telbezo.Palplus.Simulation;

namespace Telbezo.Palplus.PalPlusApi
{
    /// <summary>The services of one machine, here a simulated machine read from an XML file.</summary>
    public class PalMachineServices
    {
        /// <summary>Reads the machine file; throws PalException with a readable message when missing or malformed.</summary>
        public PalMachineServices(string machineFile)
        {
            Machine = MachineFile.Read(machineFile);
            DataService = new DataService(Machine);
            ExecutionService = new ExecutionService(Machine);
        }

        public IMachineDataService DataService { get; }

        public IMachineExecutionService ExecutionService { get; }

        internal SimMachine Machine { get; }
    }
}
