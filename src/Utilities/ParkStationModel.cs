/*
 * Caches the park station objects, with their children, read from the machine data service, and
 * answers questions about them from that cache. The constructor fills the cache, and only Reload
 * refills it. The child objects checked by HasPrimaryParkstation and GetTools are still loaded in
 * full from the service on every call.
 */
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.LocalTerminal.Application.Utilities
{
    /// <summary>
    /// The park stations of the machine and the tools they hold.
    /// </summary>
    public class ParkStationModel
    {
        private const string ParkStationDescription = "ParkStationDescription";
        private readonly IMachineDataService dataService;
        private List<IMachineObjectData> parkStations;

        public ParkStationModel(IMachineDataService dataService)
        {
            this.dataService = dataService;
            Reload();
        }

        public void Reload()
        {
            // Stations are looked up by their description and loaded with their children only,
            // which is what the queries below walk.
            parkStations = dataService.GetMachineObjects(MachineObjectReference.FromDescription(ParkStationDescription), ParameterFragment.Children).ToList();
        }

        public IEnumerable<MachineObjectReference> GetAllParkStations()
        {
            // Returns a new list of references rather than the cached list.
            return parkStations.Select(parkStation => parkStation.GetReference()).ToList();
        }

        /// <summary>
        /// Whether the primary (first) park station is defined: its reference point has been taught.
        /// </summary>
        public bool HasPrimaryParkstation
        {
            get
            {
                // Take(1) limits the check to the first station. The result is false when there
                // are no stations, or when no reference point child of the first station has a
                // teach point.
                return parkStations.Take(1)
                    .SelectMany(parkStation => parkStation.Children)
                    .Where(child => child.DescriptionName == "ReferencePointDescription")
                    .Any(child => dataService.GetMachineObject(child, ParameterFragment.All).TeachPoints.Any());
            }
        }

        /// <summary>
        /// The tools held by the park stations.
        /// </summary>
        public IEnumerable<IMachineObjectData> GetTools()
        {
            return parkStations
                .SelectMany(parkStation => parkStation.Children)
                .Where(child => IsTool(child.DescriptionName))
                .Select(child => dataService.GetMachineObject(child, ParameterFragment.All))
                .ToList();
        }

        private bool IsTool(string descriptionName)
        {
            // A description the service does not return counts as not a tool.
            var description = dataService.GetMachineObjectDescription(descriptionName);
            return description != null && description.HasCapability("ITool");
        }
    }
}
