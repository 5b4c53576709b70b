// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.Simulation
{
    /// <summary>The activities the simulated machine carries out, by name: add rows to the table.</summary>
    internal static class SimActivities
    {
        /// <summary>Simulated duration of one activity; an abort during it ends the task Failed.</summary>
        private const int DurationMilliseconds = 50;

        // (machine, resource of the scheduler, arguments) -> result; runs under the machine lock.
        private static readonly Dictionary<string, Func<SimMachine, RobotResources, object[], object>> Handlers =
            new Dictionary<string, Func<SimMachine, RobotResources, object[], object>>
            {
                { "MoveToEjectPosition", (m, r, args) => MoveHead(m, Arm(m, r, args), "EjectPosition") },
                { "MoveToHome", (m, r, args) => MoveHead(m, Arm(m, r, args), "HomePosition") },
                { "HomeDrive", (m, r, args) => HomeDrive(m, Argument(args, 0)) },
                { "CheckPenetrationPosition", (m, r, args) => MoveToVial(m, Arm(m, r, new object[0]), Argument(args, 0), null, 0) },
                { "SpmeCheckFiberExposure", (m, r, args) => MoveToVial(m, Arm(m, r, new object[0]), Argument(args, 0), (int)args[1], ((Quantity)args[2]).ConvertTo("mm").Value) },
                { "LeaveTeachPosition", (m, r, args) => Retract(m, Arm(m, r, new object[0])) },
                { "SpmeLeaveObject", (m, r, args) => Retract(m, Arm(m, r, new object[0])) },
                { "CheckReferencePosition", (m, r, args) => CheckReferencePosition(m, Arm(m, r, new object[0]), m.RequireObject(Argument(args, 0))) },
                { "CalibrateDrive", (m, r, args) => HomeDrive(m, Argument(args, 0)) },
                { "MoveToTeachPoint", (m, r, args) => MoveToTeachPoint(m, Arm(m, r, new object[0]), m.RequireObject(Argument(args, 0))) },
                { "ChangeTool", (m, r, args) => ChangeTool(m, Arm(m, r, args), m.RequireObject(Argument(args, 1))) },
            };

        internal static IActivityResultData Execute(SimMachine machine, RobotResources resource, IActivityData activity, WaitHandle abort)
        {
            var name = activity?.Name ?? "(none)";
            if (!Handlers.TryGetValue(name, out var handler))
            {
                throw new PalOperationFailedException("The activity '" + name + "' is unknown.", "MessageActivityUnknown", name);
            }

            if (abort.WaitOne(DurationMilliseconds))
            {
                throw new PalOperationFailedException("The activity '" + name + "' was aborted.", "MessageActivityAborted", name);
            }

            lock (machine)
            {
                return new ActivityResult { Name = name, Result = handler(machine, resource, activity.Arguments ?? new object[0]) };
            }
        }

        private static MachineObjectReference Argument(object[] args, int index) => args.Length > index ? args[index] as MachineObjectReference : null;

        /// <summary>The arm named by the first argument, else the arm of the scheduler's resource.</summary>
        private static SimObject Arm(SimMachine machine, RobotResources resource, object[] args)
        {
            var reference = Argument(args, 0);
            return reference != null ? machine.RequireArm(reference) : machine.ArmOf(resource)
                ?? throw new PalResourceNotAvailableException("There is no robot arm for " + resource + ".", "MessageNoRobotArm", resource);
        }

        /// <summary>Head := the arm's vector parameter; the result is the new head position.</summary>
        private static object MoveHead(SimMachine machine, SimObject arm, string positionParameter)
        {
            machine.RequireHomed(arm);
            if (!(arm.GetParameter(positionParameter)?.Value is Vector target))
            {
                throw new PalOperationFailedException("'" + arm.Name + "' has no vector parameter '" + positionParameter + "'.", "ActivityExecution_General");
            }

            machine.StateOf(arm).SetHead(target);
            return machine.StateOf(arm).Head;
        }

        /// <summary>The drive's IsHomed := true and its axis position on its arm := 0 mm (the result).</summary>
        private static object HomeDrive(SimMachine machine, MachineObjectReference reference)
        {
            var drive = machine.RequireObject(reference);
            var isHomed = drive.GetParameter("IsHomed")
                ?? throw new PalResourceNotAvailableException("'" + drive.Name + "' is not a drive.", "MessageObjectUnknown", drive.Name);
            isHomed.Value = true;
            var arm = drive.Parent;
            while (arm != null && !machine.IsArm(arm))
            {
                arm = arm.Parent;
            }

            var position = new Quantity(0, "mm");
            if (arm != null && machine.AxisOf(drive) is RobotAxis axis)
            {
                machine.StateOf(arm).Set(axis, position);
            }

            return position;
        }

        /// <summary>
        /// The needle of the arm's mounted tool over vial <paramref name="index"/> of the rack (its rack type's
        /// PenetrationItemIndex when null), <paramref name="depth"/> mm into it; the result is the head position.
        /// </summary>
        private static object MoveToVial(SimMachine machine, SimObject arm, MachineObjectReference rackReference, int? index, double depth)
        {
            machine.RequireHomed(arm);
            RequireTool(machine, arm);
            var rack = machine.RequireObject(rackReference);
            var rackType = machine.RequireObject(rack.GetParameter("RackType")?.Value as MachineObjectReference);
            var item = (index ?? (int)rackType.GetParameter("PenetrationItemIndex").Value) - 1;
            var columns = (int)rackType.GetParameter("Columns").Value;
            var pitch = (double)rackType.GetParameter("Pitch").Value;
            var origin = ((Vector)rackType.GetParameter("Position").Value);
            machine.StateOf(arm).SetHead(new Vector(
                new Quantity(origin.X.ConvertTo("mm").Value + item % columns * pitch, "mm"),
                new Quantity(origin.Y.ConvertTo("mm").Value + item / columns * pitch, "mm"),
                new Quantity(origin.Z.ConvertTo("mm").Value + depth, "mm")));
            return machine.StateOf(arm).Head;
        }

        /// <summary>Head := the reference point's teach point less the mounted tool's CalibrationLeftHead.</summary>
        private static object CheckReferencePosition(SimMachine machine, SimObject arm, SimObject referencePoint)
        {
            machine.RequireHomed(arm);
            var compensation = RequireTool(machine, arm).GetParameter("CalibrationLeftHead")?.Value as Vector ?? new Vector();
            machine.StateOf(arm).SetHead(referencePoint.TeachPoints.First() - compensation);
            return machine.StateOf(arm).Head;
        }

        /// <summary>Head := the object's first teach point.</summary>
        private static object MoveToTeachPoint(SimMachine machine, SimObject arm, SimObject target)
        {
            machine.RequireHomed(arm);
            var teachPoint = target.TeachPoints.FirstOrDefault()
                ?? throw new PalOperationFailedException("'" + target.Name + "' has no teach point.", "ActivityExecution_General");
            machine.StateOf(arm).SetHead(teachPoint);
            return machine.StateOf(arm).Head;
        }

        /// <summary>Z := 0 mm, the needle out of any object; the result is the head position.</summary>
        private static object Retract(SimMachine machine, SimObject arm)
        {
            machine.RequireHomed(arm);
            machine.StateOf(arm).Set(RobotAxis.Z, new Quantity(0, "mm"));
            return machine.StateOf(arm).Head;
        }

        /// <summary>The tool leaves its park station for the arm's adapter; the adapter's tool takes its place.</summary>
        private static object ChangeTool(SimMachine machine, SimObject arm, SimObject tool)
        {
            machine.RequireHomed(arm);
            var adapter = arm.Children.First(child => child.Description.IsDerivedFrom("AdapterControlDescription"));
            var station = tool.Parent;
            foreach (var mounted in adapter.Children.Where(child => child.Description.HasCapability("ITool")).ToList())
            {
                Move(mounted, station);
            }

            Move(tool, adapter);
            return tool.Reference;
        }

        private static void Move(SimObject child, SimObject parent)
        {
            child.Parent.Children.Remove(child);
            parent.Children.Add(child);
            child.Parent = parent;
        }

        private static SimObject RequireTool(SimMachine machine, SimObject arm) =>
            arm.SelfAndDescendants().FirstOrDefault(o => o.Description.HasCapability("ITool"))
                ?? throw new PalOperationFailedException("'" + arm.Name + "' has no tool mounted.", "MessageNoToolMounted", arm.Name);

        private sealed class ActivityResult : IActivityResultData
        {
            public string Name { get; set; }

            public object Result { get; set; }
        }
    }
}
