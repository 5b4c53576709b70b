using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using System;

namespace Telbezo.Palplus.LocalTerminal.Application.Utilities
{
    /// <summary>
    /// Utility method set for <see cref="StateDescription"/>
    /// </summary>
    internal static class StateDescriptionUtility
    {
        /// <summary>
        /// Checks the is executing the state activity.
        /// </summary>
        /// <param name="stateDescription">The state description.</param>
        /// <returns>
        /// <value><c>true</c> if is executing the activity; otherwise, <c>false</c>.</value>
        /// </returns>
        /// <exception cref="System.ArgumentNullException">Value cannot be null.
        /// Parameter name: stateDescription</exception>
        public static bool IsActivityRunning(this StateDescription stateDescription)
        {
            if (stateDescription == null)
            {
                throw new ArgumentNullException("stateDescription");
            }

            // Because of the short-circuit, the head state is read only during activity execution.
            // GetActivityState can throw only in that case.
            return
                stateDescription.OperationState == MachineOperationState.ActivityExecution
                    && GetActivityState(stateDescription) == ActivityState.ActivityRunning;
        }

        /// <summary>
        /// Checks if the state activity is ready for activity.
        /// </summary>
        /// <param name="stateDescription">The state description.</param>
        /// <returns>
        /// <value><c>true</c> if the state operation is ready for activity; otherwise, <c>false</c>.</value>
        /// </returns>
        /// <exception cref="System.ArgumentNullException">Value cannot be null.
        /// Parameter name: stateDescription</exception>
        public static bool IsReadyForActivity(this StateDescription stateDescription)
        {
            if (stateDescription == null)
            {
                throw new ArgumentNullException("stateDescription");
            }

            // Outside activity execution the machine is never ready, whatever the head states are.
            if (stateDescription.OperationState == MachineOperationState.ActivityExecution)
            {
                var activityState = GetActivityState(stateDescription);
                // Both ready states count, including being ready for the next activity in a
                // running sequence.
                return activityState == ActivityState.ReadyForNextActivity
                    || activityState == ActivityState.ReadyForActivity;
            }

            return false;
        }

        /// <summary>
        /// Checks if the state operation is setup mode.
        /// </summary>
        /// <param name="stateDescription">The state description.</param>
        /// <returns>
        /// <value><c>true</c> if the state operation is setup; otherwise, <c>false</c>.</value>
        /// </returns>
        /// <exception cref="System.ArgumentNullException">Value cannot be null.
        /// Parameter name: stateDescription</exception>
        public static bool IsOperationSetup(this StateDescription stateDescription)
        {
            if (stateDescription == null)
            {
                throw new ArgumentNullException("stateDescription");
            }

            return stateDescription.OperationState == MachineOperationState.Setup;
        }

        /// <summary>
        /// Checks the is executing the state operation.
        /// </summary>
        /// <param name="stateDescription">The state description.</param>
        /// <returns>
        /// <value><c>true</c> if is executing the operation; otherwise, <c>false</c>.</value>
        /// </returns>
        /// <exception cref="System.ArgumentNullException">Value cannot be null.
        /// Parameter name: stateDescription</exception>
        public static bool IsActivityExecution(this StateDescription stateDescription)
        {
            if (stateDescription == null)
            {
                throw new ArgumentNullException("stateDescription");
            }

            return stateDescription.OperationState == MachineOperationState.ActivityExecution;
        }

        /// <summary>
        /// Checks the is executing the backup restore operation.
        /// </summary>
        /// <param name="stateDescription">The state description.</param>
        /// <returns>
        /// <value><c>true</c> if is executing a BackupRestore; otherwise, <c>false</c>.</value>
        /// </returns>
        /// <exception cref="System.ArgumentNullException">Value cannot be null.
        /// Parameter name: stateDescription</exception>
        public static bool IsBackupRestore(this StateDescription stateDescription)
        {
            if (stateDescription == null)
            {
                throw new ArgumentNullException("stateDescription");
            }

            return stateDescription.OperationState == MachineOperationState.BackupRestore;
        }

        /// <summary>
        /// Checks if the state allows an exclusive access.
        /// </summary>
        /// <param name="stateDescription">The state description.</param>
        /// <returns>
        /// <value><c>true</c> if the state allows an exclusive access; otherwise, <c>false</c>.</value>
        /// </returns>
        /// <exception cref="System.ArgumentNullException">Value cannot be null.
        /// Parameter name: stateDescription</exception>
        public static bool IsEnterExclusiveAccessAllowed(this StateDescription stateDescription)
        {
            if (stateDescription == null)
            {
                throw new ArgumentNullException("stateDescription");
            }

            // Every executor must be in ReadyForActivity. With no executors at all this returns
            // true.
            foreach (var activityState in stateDescription.ActivityExecutorStates)
            {
                if (activityState != ActivityState.ReadyForActivity)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if the is a dual head machine.
        /// </summary>
        /// <param name="stateDescription">The state description.</param>
        /// <returns>
        /// <value><c>true</c> if it is a dual head machine; otherwise, <c>false</c>.</value>
        /// </returns>
        /// <exception cref="System.ArgumentNullException">Value cannot be null.
        /// Parameter name: stateDescription</exception>
        public static bool IsDualHeadMachine(this StateDescription stateDescription)
        {
            if (stateDescription == null)
            {
                throw new ArgumentNullException("stateDescription");
            }

            // A machine counts as dual-head exactly when an executor exists for the right head.
            return stateDescription.ActivityExecutorExists(RobotResources.RightHead);
        }

        /// <summary>
        /// Checks the is the state reservation exclusive.
        /// </summary>
        /// <param name="stateDescription">The state description.</param>
        /// <returns>
        /// <value><c>true</c> if the state reservation is exclusive; otherwise, <c>false</c>.</value>
        /// </returns>
        /// <exception cref="System.ArgumentNullException">Value cannot be null.
        /// Parameter name: stateDescription</exception>
        public static bool IsExclusiveAccess(this StateDescription stateDescription)
        {
            if (stateDescription == null)
            {
                throw new ArgumentNullException("stateDescription");
            }

            return stateDescription.ReservationMode == AccessMode.Exclusive;
        }

        /// <summary>
        /// The left head is preferred over None. If neither executor exists,
        /// PalResourceNotAvailableException is thrown.
        /// </summary>
        private static ActivityState GetActivityState(StateDescription stateDescription)
        {
            if (stateDescription.ActivityExecutorExists(RobotResources.LeftHead))
            {
                return stateDescription.GetActivityExecutorState(RobotResources.LeftHead);
            }

            if (stateDescription.ActivityExecutorExists(RobotResources.None))
            {
                return stateDescription.GetActivityExecutorState(RobotResources.None);
            }

            throw new PalResourceNotAvailableException("There is no robot arm Left or None ");
        }
    }
}
