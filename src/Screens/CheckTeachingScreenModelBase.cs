/*
 * Base for workflow pages that check a machine object's teach point. On activation, TeachPoint
 * becomes the object's first teach point and Check becomes the default action. Check runs a
 * move-to-teach-point activity, and only when the activity completes does Next become the default.
 * Next advances the workflow. MachineObject must be set before activation, since the title,
 * activation and Check read it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusApi.Task;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// A workflow page that checks a teach point of a machine object: Check moves there, then Next goes on.
    /// </summary>
    public class CheckTeachingScreenModelBase : WorkflowScreenModelBase
    {
        public const string TeachingImageChanged = "TeachPicture";

        private Vector teachPoint;
        private Image teachingImage;

        public CheckTeachingScreenModelBase(ApplicationWorkflowBase workflow)
            : base(workflow)
        {
            // Check is allowed only while the machine is idle or waiting and no utility activity
            // runs; Next is blocked only by a utility activity.
            CheckTeachPointUserAction = new GenericUserAction("Check", TerminalResources.MenuItem_Check, CheckPositionAsync, () => true, () => IsMachineIdleOrWaiting() && !IsUtilityActivityRunning);
            ActivateNextScreenUserAction = new GenericUserAction("Next", TerminalResources.MenuItem_NextStep, ExecuteNextPage, () => true, () => !IsUtilityActivityRunning);
        }

        public virtual IMachineObjectData MachineObject { get; set; }

        public IUserAction CheckTeachPointUserAction { get; private set; }

        public IUserAction ActivateNextScreenUserAction { get; private set; }

        public Vector TeachPoint
        {
            get { return teachPoint; }
            set
            {
                teachPoint = value;
                OnPropertyChanged(TeachPointChanged);
            }
        }

        public Image TeachingImage
        {
            get { return teachingImage; }
            protected set
            {
                teachingImage = value;
                OnPropertyChanged(TeachingImageChanged);
            }
        }

        protected CultureInfo Culture
        {
            get { return CultureInfo.CurrentCulture; }
        }

        /// <summary>
        /// A new assistant is built on each read, bound to the current arm model.
        /// </summary>
        protected virtual WorkflowAssistant WorkflowAssistant
        {
            get { return new WorkflowAssistant(Controller.MachineServices.DataService, RobotArmModel); }
        }

        protected ActivityTaskScheduler LeftHeadActivities
        {
            get { return Controller.GetExecutor(RobotResources.LeftHead); }
        }

        /// <summary>
        /// Does nothing here; a hook that subclasses may override.
        /// </summary>
        public virtual void SetTeachingImage()
        {
        }

        /// <summary>
        /// Whether the head's executor can take an activity now.
        /// </summary>
        protected bool AcquireResource(RobotResources resource)
        {
            // This only tests whether the executor is free; it does not reserve it.
            return IsFree(Controller.GetExecutor(resource));
        }

        public override string TitleDescription
        {
            get { return MachineObject.Name; }
        }

        public override string StatusText
        {
            get { return TerminalResources.Task_CheckTeachingModules; }
        }

        public override string InfoText
        {
            get { return TerminalResources.InfoText_CheckTeaching; }
        }

        /// <summary>
        /// Moves the arm to the machine object's teach point; afterwards Next goes on.
        /// </summary>
        protected virtual void CheckPositionAsync()
        {
            // The default action switches to Next only in the activity's completion callback.
            RunActivity(WorkflowAssistant.CreateMoveToTeachPointTask(MachineObject.GetReference()), () => DefaultUserAction = ActivateNextScreenUserAction, null);
        }

        protected override void HandleScreenActivated(object sender, EventArgs e)
        {
            // This is null when the object has no teach points, and the view then shows an empty
            // line.
            TeachPoint = MachineObject.TeachPoints.FirstOrDefault();
            DefaultUserAction = CheckTeachPointUserAction;
        }

        /// <summary>
        /// Check comes first, then Next, for subclasses that expose both.
        /// </summary>
        protected IEnumerable<IUserAction> CreateUserActions()
        {
            return new[] { CheckTeachPointUserAction, ActivateNextScreenUserAction };
        }

        protected void MoveToHomeAndCloseWorkflowAsync()
        {
            CleanupAndCloseWorkflowAsync(true);
        }
    }
}
