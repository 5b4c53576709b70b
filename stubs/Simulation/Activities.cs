// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using System;
using System.Collections.Generic;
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

        private sealed class ActivityResult : IActivityResultData
        {
            public string Name { get; set; }

            public object Result { get; set; }
        }
    }
}
