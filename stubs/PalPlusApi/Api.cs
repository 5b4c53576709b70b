// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using System;
using System.Collections.Generic;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;

namespace Telbezo.Palplus.PalPlusApi
{
    /// <summary>The axes of a robot arm.</summary>
    public enum RobotAxis { X, Y, Z, W, S, Common, Eject }

    /// <summary>The part of the arm whose position is meant.</summary>
    public enum RobotPart { Head, NeedleTipout }

    /// <summary>Teaching modes of an arm.</summary>
    public enum TeachingMode { None, Touchup }

    /// <summary>The description (type) of machine objects.</summary>
    public interface IMachineObjectDescription
    {
        string DescriptionName { get; }

        /// <summary>Null at the root.</summary>
        string BaseDescriptionName { get; }

        string DisplayName { get; }

        /// <summary>The roles that may use objects of this description.</summary>
        AccessLevels AccessLevel { get; }

        /// <summary>Own capabilities plus inherited ones.</summary>
        bool HasCapability(string capability);

        /// <summary>True for itself and every base.</summary>
        bool IsDerivedFrom(string descriptionName);
    }

    /// <summary>A copy of one machine object's data; save it to change the machine.</summary>
    public interface IMachineObjectData
    {
        int ObjectId { get; }

        string Name { get; set; }

        IMachineObjectDescription MachineObjectDescription { get; }

        /// <summary>All parameters in file order.</summary>
        IEnumerable<IParameter> Parameters { get; }

        IList<Vector> TeachPoints { get; }

        /// <summary>References of the child objects in the tree.</summary>
        IEnumerable<MachineObjectReference> Children { get; }

        MachineObjectReference GetReference();

        /// <summary>Null when absent.</summary>
        IParameter GetParameter(string parameterName);

        /// <summary>T around the same data; null when the object is not of T's description (or derived).</summary>
        T ToModelObject<T>() where T : class;

        /// <summary>A detached copy; its changes land on SaveMachineObject.</summary>
        IMachineObjectData CreateUpdateObject();

        void SetValue(string parameterName, object value);
    }

    /// <summary>Reads and saves the machine objects.</summary>
    public interface IMachineDataService
    {
        /// <summary>The object with the reference's id, or all objects of its description incl. derived ones.</summary>
        IEnumerable<IMachineObjectData> GetMachineObjects(MachineObjectReference reference, ParameterFragment fragment);

        /// <summary>Every object, in tree order.</summary>
        IEnumerable<IMachineObjectData> GetMachineObjects(ParameterFragment fragment);

        /// <summary>Throws PalException (key "MessageObjectUnknown") when unknown.</summary>
        IMachineObjectData GetMachineObject(MachineObjectReference reference, ParameterFragment fragment = ParameterFragment.All);

        /// <summary>Null when unknown.</summary>
        IMachineObjectDescription GetMachineObjectDescription(string descriptionName);

        /// <summary>The root objects with their subtrees.</summary>
        IEnumerable<ITree<MachineObjectReference>> GetMachineObjectTrees();

        /// <summary>Copies parameters, name and teach points into the tree.</summary>
        void SaveMachineObject(IMachineObjectData data);

        string MachineName { get; set; }

        /// <summary>The machine's clock.</summary>
        DateTime MachineTime { get; set; }

        /// <summary>Writes a backup file of the machine data with the comment; returns its path.</summary>
        string CreateBackup(string comment);
    }

    /// <summary>Moves and states of the machine.</summary>
    public interface IMachineExecutionService
    {
        StateDescription GetStateDescription();

        /// <summary>Throws PalException when the arm is not homed.</summary>
        Vector GetHeadPosition(MachineObjectReference robotArm);

        Quantity GetPosition(MachineObjectReference robotArm, RobotAxis axis, RobotPart part);

        void MoveToPosition(Guid clientId, MachineObjectReference robotArm, RobotAxis axis, RobotPart part, Quantity position, bool wait);

        void MoveToPositionSynchronized(Guid clientId, MachineObjectReference robotArm, RobotAxis axis1, RobotAxis axis2, RobotPart part, Quantity position);

        bool EnterTeachingMode(Guid clientId, TeachingMode mode, MachineObjectReference robotArm);

        bool LeaveTeachingMode(Guid clientId, MachineObjectReference robotArm);

        TeachingMode GetTeachingMode(MachineObjectReference robotArm);

        /// <summary>Exclusive reservation; false when an activity runs or already exclusive.</summary>
        bool EnterMaintenanceMode();

        void LeaveMaintenanceMode();

        /// <summary>False when already locked.</summary>
        bool LockRoboterResource(RobotResources resource);

        void UnlockRoboterResource(RobotResources resource);
    }

    /// <summary>One activity: a name and its arguments.</summary>
    public interface IActivityData
    {
        string Name { get; }

        object[] Arguments { get; }
    }

    /// <summary>The result of an activity.</summary>
    public interface IActivityResultData
    {
        string Name { get; }

        object Result { get; }
    }
}
