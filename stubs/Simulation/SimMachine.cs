// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.Simulation
{
    /// <summary>The simulated machine: descriptions, object tree, arm and executor states. Every access locks this object.</summary>
    internal sealed class SimMachine
    {
        // Drive descriptions and the axis each one moves.
        private static readonly Dictionary<string, RobotAxis> DriveAxes = new Dictionary<string, RobotAxis>
        {
            { "DriveXDescription", RobotAxis.X }, { "DriveYDescription", RobotAxis.Y }, { "DriveZBasicDescription", RobotAxis.Z },
            { "DriveWBasicDescription", RobotAxis.W }, { "DriveEjectDescription", RobotAxis.Eject },
        };

        private readonly Dictionary<int, ArmState> arms = new Dictionary<int, ArmState>();

        internal SimMachine(string name, Dictionary<string, SimDescription> descriptions, List<SimObject> roots)
        {
            Name = name;
            Descriptions = descriptions;
            Roots = roots;
            foreach (var arm in AllObjects().Where(IsArm))
            {
                arms.Add(arm.Id, new ArmState());
                if (IsHomed(arm) && arm.GetParameter("HomePosition")?.Value is Vector home)
                {
                    arms[arm.Id].SetHead(home);
                }
            }
        }

        internal string Name { get; set; }

        internal Dictionary<string, SimDescription> Descriptions { get; }

        internal List<SimObject> Roots { get; }

        internal bool Maintenance { get; set; }

        /// <summary>The machine's clock less the computer's.</summary>
        internal TimeSpan ClockOffset { get; set; }

        internal HashSet<RobotResources> Locks { get; } = new HashSet<RobotResources>();

        internal Dictionary<RobotResources, int> Running { get; } = new Dictionary<RobotResources, int>();

        internal Dictionary<RobotResources, int> Sessions { get; } = new Dictionary<RobotResources, int>();

        internal T Locked<T>(Func<T> action)
        {
            lock (this)
            {
                return action();
            }
        }

        internal IEnumerable<SimObject> AllObjects() => Roots.SelectMany(root => root.SelfAndDescendants());

        internal SimObject RequireObject(MachineObjectReference reference)
        {
            var found = reference == null ? null : AllObjects().FirstOrDefault(o => o.Id == reference.ObjectId);
            if (found == null)
            {
                var text = reference == null ? "(none)" : "#" + reference.ObjectId + " (" + reference.DescriptionName + ")";
                throw new PalResourceNotAvailableException("The machine object " + text + " is unknown.", "MessageObjectUnknown", text);
            }

            return found;
        }

        /// <summary>An arm is an object whose description derives from RobotArmBasicDescription.</summary>
        internal bool IsArm(SimObject o) => o.Description.IsDerivedFrom("RobotArmBasicDescription");

        internal SimObject RequireArm(MachineObjectReference reference)
        {
            var arm = RequireObject(reference);
            if (!IsArm(arm))
            {
                throw new PalResourceNotAvailableException("'" + arm.Name + "' is not a robot arm.", "MessageObjectUnknown", arm.Name);
            }

            return arm;
        }

        internal ArmState StateOf(SimObject arm) => arms[arm.Id];

        /// <summary>LeftHead for an arm whose parameter Side is "Left", RightHead for "Right", else None.</summary>
        internal RobotResources SideOf(SimObject arm)
        {
            var side = arm.GetParameter("Side")?.Value as string;
            return "Left".Equals(side, StringComparison.OrdinalIgnoreCase) ? RobotResources.LeftHead
                : "Right".Equals(side, StringComparison.OrdinalIgnoreCase) ? RobotResources.RightHead : RobotResources.None;
        }

        internal SimObject ArmOf(RobotResources resource) =>
            resource == RobotResources.None ? null : AllObjects().FirstOrDefault(o => IsArm(o) && SideOf(o) == resource);

        internal RobotAxis? AxisOf(SimObject drive) =>
            DriveAxes.Where(pair => drive.Description.IsDerivedFrom(pair.Key)).Select(pair => (RobotAxis?)pair.Value).FirstOrDefault();

        /// <summary>An arm counts as homed when its X, Y and Z drives (its children) have IsHomed = true.</summary>
        internal bool IsHomed(SimObject arm) => new[] { RobotAxis.X, RobotAxis.Y, RobotAxis.Z }.All(
            axis => arm.Children.Any(drive => AxisOf(drive) == axis && true.Equals(drive.GetParameter("IsHomed")?.Value)));

        internal void RequireHomed(SimObject arm)
        {
            if (!IsHomed(arm))
            {
                throw new PalOperationFailedException("The drives of '" + arm.Name + "' are not homed.", "MessageDrivesNotHomed", arm.Name);
            }
        }

        internal void Count(Dictionary<RobotResources, int> counter, RobotResources resource, int delta)
        {
            lock (this)
            {
                counter[resource] = Count(counter, resource) + delta;
            }
        }

        /// <summary>
        /// The simulated machine always operates in ActivityExecution; maintenance mode is the exclusive reservation.
        /// Per arm side an executor: ActivityRunning, ReadyForNextActivity (session open) or ReadyForActivity.
        /// </summary>
        internal StateDescription GetState()
        {
            var executors = new Dictionary<RobotResources, ActivityState>();
            foreach (var side in AllObjects().Where(IsArm).Select(SideOf).Where(side => side != RobotResources.None).Distinct())
            {
                executors.Add(side, Count(Running, side) > 0 ? ActivityState.ActivityRunning
                    : Count(Sessions, side) > 0 ? ActivityState.ReadyForNextActivity : ActivityState.ReadyForActivity);
            }

            return new StateDescription(MachineOperationState.ActivityExecution, Maintenance ? AccessMode.Exclusive : AccessMode.Shared, executors);
        }

        internal bool AnyRunning() => Running.Values.Any(n => n > 0);

        private static int Count(Dictionary<RobotResources, int> counter, RobotResources resource) =>
            counter.TryGetValue(resource, out var count) ? count : 0;
    }

    /// <summary>A machine-object description.</summary>
    internal sealed class SimDescription : IMachineObjectDescription
    {
        private readonly HashSet<string> capabilities;

        internal SimDescription(string name, string baseName, string displayName, AccessLevels accessLevel, IEnumerable<string> capabilities)
        {
            DescriptionName = name;
            BaseDescriptionName = baseName;
            DisplayName = displayName;
            AccessLevel = accessLevel;
            this.capabilities = new HashSet<string>(capabilities);
        }

        public string DescriptionName { get; }

        public string BaseDescriptionName { get; }

        public string DisplayName { get; }

        public AccessLevels AccessLevel { get; }

        internal SimDescription Base { get; set; }

        public bool HasCapability(string capability) => capabilities.Contains(capability) || (Base != null && Base.HasCapability(capability));

        public bool IsDerivedFrom(string descriptionName) => DescriptionName == descriptionName || (Base != null && Base.IsDerivedFrom(descriptionName));
    }

    /// <summary>One object of the machine's tree.</summary>
    internal sealed class SimObject
    {
        internal SimObject(int id, string name, SimDescription description, SimObject parent)
        {
            Id = id;
            Name = name;
            Description = description;
            Parent = parent;
        }

        internal int Id { get; }

        internal string Name { get; set; }

        internal SimDescription Description { get; }

        internal SimObject Parent { get; set; }

        internal List<ParameterValue> Parameters { get; set; } = new List<ParameterValue>();

        internal List<Vector> TeachPoints { get; set; } = new List<Vector>();

        internal List<SimObject> Children { get; } = new List<SimObject>();

        internal MachineObjectReference Reference => new MachineObjectReference(Id, Description.DescriptionName);

        internal ParameterValue GetParameter(string name) => Parameters.FirstOrDefault(p => p.Name == name);

        internal IEnumerable<SimObject> SelfAndDescendants() => new[] { this }.Concat(Children.SelectMany(c => c.SelfAndDescendants()));

        internal ObjectData Snapshot() =>
            new ObjectData(Id, Name, Description, Parameters.Select(p => p.Clone()), TeachPoints, Children.Select(c => c.Reference));
    }

    /// <summary>Axis positions (X, Y, Z in mm form the head position) and the teaching mode of one arm.</summary>
    internal sealed class ArmState
    {
        private readonly Dictionary<RobotAxis, Quantity> positions = new Dictionary<RobotAxis, Quantity>();

        internal TeachingMode TeachingMode { get; set; }

        internal Guid TeachingClient { get; set; }

        internal Vector Head => new Vector(Get(RobotAxis.X), Get(RobotAxis.Y), Get(RobotAxis.Z));

        internal void SetHead(Vector head)
        {
            Set(RobotAxis.X, head.X);
            Set(RobotAxis.Y, head.Y);
            Set(RobotAxis.Z, head.Z);
        }

        internal Quantity Get(RobotAxis axis) => positions.TryGetValue(axis, out var position) ? position : new Quantity(0, "mm");

        internal void Set(RobotAxis axis, Quantity position) =>
            positions[axis] = axis == RobotAxis.X || axis == RobotAxis.Y || axis == RobotAxis.Z ? position.ConvertTo("mm") : position;
    }
}
