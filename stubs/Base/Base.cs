// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base.Exceptions;

namespace Telbezo.Palplus.Base
{
    /// <summary>The robot heads that run activities.</summary>
    public enum RobotResources { None, LeftHead, RightHead }

    /// <summary>User roles; a description's access level is the set of roles that may use it.</summary>
    [Flags]
    public enum AccessLevels { None = 0, User = 1, SuperUser = 2, Service = 4, ServicePlus = 8, Admin = 16, Administrator = Admin }

    /// <summary>What the machine as a whole is doing.</summary>
    public enum MachineOperationState { Setup, ActivityExecution, BackupRestore }

    /// <summary>State of one activity executor (robot head).</summary>
    public enum ActivityState { ReadyForActivity, ReadyForNextActivity, ActivityRunning }

    /// <summary>Reservation of the machine.</summary>
    public enum AccessMode { Shared, Exclusive }

    /// <summary>Names a machine object by id (equality by ObjectId); ObjectId 0 names every object of a description or one deriving from it.</summary>
    public class MachineObjectReference
    {
        /// <summary>A reference to one object.</summary>
        public MachineObjectReference(int objectId, string descriptionName)
        {
            ObjectId = objectId;
            DescriptionName = descriptionName;
        }

        /// <summary>The object id; 0 for a description-only reference.</summary>
        public int ObjectId { get; }

        /// <summary>The name of the object's description.</summary>
        public string DescriptionName { get; }

        /// <summary>A reference to every object of the description or one deriving from it.</summary>
        public static MachineObjectReference FromDescription(string descriptionName) => new MachineObjectReference(0, descriptionName);

        public static bool operator ==(MachineObjectReference a, MachineObjectReference b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

        public static bool operator !=(MachineObjectReference a, MachineObjectReference b) => !(a == b);

        public override bool Equals(object obj) => obj is MachineObjectReference other && other.ObjectId == ObjectId;

        public override int GetHashCode() => ObjectId;
    }

    /// <summary>A snapshot of the machine's operation state, reservation and activity executors (one per arm side).</summary>
    public class StateDescription
    {
        private readonly Dictionary<RobotResources, ActivityState> executors;

        internal StateDescription(MachineOperationState operationState, AccessMode reservationMode, Dictionary<RobotResources, ActivityState> executors)
        {
            OperationState = operationState;
            ReservationMode = reservationMode;
            this.executors = executors;
        }

        public MachineOperationState OperationState { get; }

        public AccessMode ReservationMode { get; }

        public IEnumerable<ActivityState> ActivityExecutorStates => executors.Values.ToList();

        public bool ActivityExecutorExists(RobotResources resource) => executors.ContainsKey(resource);

        /// <summary>The executor's state; throws PalResourceNotAvailableException when it does not exist.</summary>
        public ActivityState GetActivityExecutorState(RobotResources resource)
        {
            if (!executors.TryGetValue(resource, out var state))
            {
                throw new PalResourceNotAvailableException("There is no activity executor for " + resource + ".");
            }

            return state;
        }
    }

    /// <summary>A node of a tree with its subtrees.</summary>
    public interface ITree<T>
    {
        T Node { get; }

        IEnumerable<ITree<T>> Children { get; }
    }

    /// <summary>Facts about the platform the program runs on.</summary>
    public static class AppEnvironment
    {
        public static bool IsWindowsCE => Environment.OSVersion.Platform == PlatformID.WinCE;
    }
}
