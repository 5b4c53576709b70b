// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.Simulation
{
    /// <summary>Answers data queries from the simulated machine's tree (copies); saves change the tree in memory.</summary>
    internal sealed class DataService : IMachineDataService
    {
        private readonly SimMachine machine;

        internal DataService(SimMachine machine)
        {
            this.machine = machine;
        }

        public string MachineName
        {
            get => machine.Locked(() => machine.Name);
            set => machine.Locked(() => machine.Name = value);
        }

        public DateTime MachineTime
        {
            get => machine.Locked(() => DateTime.Now + machine.ClockOffset);
            set => machine.Locked(() => machine.ClockOffset = value - DateTime.Now);
        }

        /// <summary>Writes the objects and their parameters (references by name, with units), with the comment, to a file in the temporary folder.</summary>
        public string CreateBackup(string comment) => machine.Locked(() =>
        {
            var file = Path.Combine(Path.GetTempPath(), "PalBackups", machine.Name + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + ".xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            new XElement("Backup",
                new XAttribute("Machine", machine.Name),
                new XAttribute("Comment", comment ?? string.Empty),
                new XAttribute("Time", (DateTime.Now + machine.ClockOffset).ToString("s", CultureInfo.InvariantCulture)),
                machine.AllObjects().Select(o => new XElement("Object",
                    new XAttribute("Id", o.Id), new XAttribute("Name", o.Name), new XAttribute("Description", o.Description.DescriptionName),
                    o.Parameters.Select(p => new XElement("Parameter", new XAttribute("Name", p.Name),
                        new XAttribute("Value", p.Value is MachineObjectReference reference ? machine.RequireObject(reference).Name : Convert.ToString(p.Value, CultureInfo.InvariantCulture) ?? string.Empty),
                        p.Unit == null ? null : new XAttribute("Unit", p.Unit.Symbol))),
                    o.TeachPoints.Select(t => new XElement("TeachPoint", new XAttribute("Value", t.ToString())))))).Save(file);
            return file;
        });

        public IEnumerable<IMachineObjectData> GetMachineObjects(MachineObjectReference reference, ParameterFragment fragment) => machine.Locked(() =>
            machine.AllObjects()
                .Where(o => reference != null && (reference.ObjectId != 0 ? o.Id == reference.ObjectId : o.Description.IsDerivedFrom(reference.DescriptionName)))
                .Select(o => (IMachineObjectData)o.Snapshot()).ToList());

        public IEnumerable<IMachineObjectData> GetMachineObjects(ParameterFragment fragment) =>
            machine.Locked(() => machine.AllObjects().Select(o => (IMachineObjectData)o.Snapshot()).ToList());

        /// <summary>The object by id, or the first object of a description-only reference.</summary>
        public IMachineObjectData GetMachineObject(MachineObjectReference reference, ParameterFragment fragment = ParameterFragment.All) =>
            machine.Locked(() => GetMachineObjects(reference, fragment).FirstOrDefault() ?? machine.RequireObject(reference).Snapshot());

        public IMachineObjectDescription GetMachineObjectDescription(string descriptionName) =>
            descriptionName != null && machine.Descriptions.TryGetValue(descriptionName, out var description) ? description : null;

        public IEnumerable<ITree<MachineObjectReference>> GetMachineObjectTrees() => machine.Locked(() => machine.Roots.Select(BuildTree).ToList());

        /// <summary>Copies the values of the tree's parameters (others are ignored), the teach points and the name.</summary>
        public void SaveMachineObject(IMachineObjectData data)
        {
            lock (machine)
            {
                var target = machine.RequireObject((data ?? throw new ArgumentNullException(nameof(data))).GetReference());
                var updated = target.Parameters.Select(p => p.Clone()).ToList();
                foreach (var parameter in data.Parameters)
                {
                    var match = updated.FirstOrDefault(p => p.Name == parameter.Name);
                    if (match != null)
                    {
                        match.Value = parameter.Value;
                    }
                }

                target.Parameters = updated;
                target.TeachPoints = data.TeachPoints.ToList();
                target.Name = string.IsNullOrEmpty(data.Name) ? target.Name : data.Name;
            }
        }

        private static ITree<MachineObjectReference> BuildTree(SimObject o) => new Tree<MachineObjectReference>(o.Reference, o.Children.Select(BuildTree));
    }

    /// <summary>Moves (instant), teaching mode, maintenance mode and locks of the simulated machine.</summary>
    internal sealed class ExecutionService : IMachineExecutionService
    {
        private readonly SimMachine machine;

        internal ExecutionService(SimMachine machine)
        {
            this.machine = machine;
        }

        public StateDescription GetStateDescription() => machine.Locked(() => machine.GetState());

        public Vector GetHeadPosition(MachineObjectReference robotArm) => machine.Locked(() => HomedArm(robotArm).Head);

        /// <summary>The part is not simulated: Head and NeedleTipout give the same.</summary>
        public Quantity GetPosition(MachineObjectReference robotArm, RobotAxis axis, RobotPart part) => machine.Locked(() => HomedArm(robotArm).Get(axis));

        public void MoveToPosition(Guid clientId, MachineObjectReference robotArm, RobotAxis axis, RobotPart part, Quantity position, bool wait) =>
            MoveToPositionSynchronized(clientId, robotArm, axis, axis, part, position);

        public void MoveToPositionSynchronized(Guid clientId, MachineObjectReference robotArm, RobotAxis axis1, RobotAxis axis2, RobotPart part, Quantity position) =>
            machine.Locked(() =>
            {
                var state = HomedArm(robotArm);
                state.Set(axis1, position);
                state.Set(axis2, position);
                return state;
            });

        /// <summary>False when the arm is not homed or another client teaches it.</summary>
        public bool EnterTeachingMode(Guid clientId, TeachingMode mode, MachineObjectReference robotArm) => machine.Locked(() =>
        {
            var arm = machine.RequireArm(robotArm);
            var state = machine.StateOf(arm);
            if (!machine.IsHomed(arm) || (state.TeachingMode != TeachingMode.None && state.TeachingClient != clientId))
            {
                return false;
            }

            state.TeachingMode = mode;
            state.TeachingClient = clientId;
            return true;
        });

        /// <summary>False when the arm is not in the client's teaching mode.</summary>
        public bool LeaveTeachingMode(Guid clientId, MachineObjectReference robotArm) => machine.Locked(() =>
        {
            var state = machine.StateOf(machine.RequireArm(robotArm));
            var leaving = state.TeachingMode != TeachingMode.None && state.TeachingClient == clientId;
            state.TeachingMode = leaving ? TeachingMode.None : state.TeachingMode;
            return leaving;
        });

        public TeachingMode GetTeachingMode(MachineObjectReference robotArm) => machine.Locked(() => machine.StateOf(machine.RequireArm(robotArm)).TeachingMode);

        public bool EnterMaintenanceMode() => machine.Locked(() => !machine.AnyRunning() && !machine.Maintenance && (machine.Maintenance = true));

        public void LeaveMaintenanceMode() => machine.Locked(() => machine.Maintenance = false);

        public bool LockRoboterResource(RobotResources resource) => machine.Locked(() => machine.Locks.Add(resource));

        public void UnlockRoboterResource(RobotResources resource) => machine.Locked(() => machine.Locks.Remove(resource));

        private ArmState HomedArm(MachineObjectReference robotArm)
        {
            var arm = machine.RequireArm(robotArm);
            machine.RequireHomed(arm);
            return machine.StateOf(arm);
        }
    }
}
