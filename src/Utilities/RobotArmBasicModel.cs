using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusObjects.MachineObjects;
using NLog;

namespace Telbezo.Palplus.LocalTerminal.Application.Utilities
{
    /// <summary>
    /// A helper class representing the model of a simple robot arm. A simple robot arm
    /// is defined by the existence of the three drive axes x, y, z.
    /// </summary>
    public class RobotArmBasicModel : IRobotArmModel
    {
        #region Private fields

        /// <summary>
        /// Errors are logged here and do not escape the constructor or the reload methods.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(RobotArmBasicModel).FullName);
        private DriveX driveX;
        private DriveY driveY;
        private DriveWBasic driveW;
        private DriveZBasic driveZ;
        private RobotArmBasic robotArm;
        private AdapterControl adapterControl;
        private List<Quantity> upperAxisLimits = new List<Quantity>();
        private List<Quantity> lowerAxisLimits = new List<Quantity>();
        private readonly IMachineDataService dataService;
        /// <summary>
        /// Subtracted from the device's minimum retraction height in Reload.
        /// </summary>
        private readonly Quantity retractionHeightOffset = new Quantity(0.5, "cm");
        private bool lastCheckPlungerValue;
        private MachineObjectReference robotArmReference;
        /// <summary>
        /// Index 0 = X, 1 = Y, 2 = Z. The W axis has no flag slot.
        /// </summary>
        private bool[] isCalibrated = new bool[3];
        private bool[] isHomed = new bool[3];

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RobotArmBasicModel"/> class.
        /// </summary>
        /// <param name="dataService">The data service.</param>
        /// <param name="robotResource">The robot resource type i.e. Handler, Platform.</param>
        /// <exception cref="System.ArgumentException">dataService</exception>
        public RobotArmBasicModel(IMachineDataService dataService, RobotResources robotResource)
        {
            // dataService is dereferenced on every reload, so it is required up front.
            if (dataService == null)
            {
                throw new ArgumentException("dataService");
            }

            if (robotResource == RobotResources.None)
            {
                throw new ArgumentException("robotResource can not be None ", "robotResource");
            }

            this.dataService = dataService;

            // Fill the limit lists before anything else, so the limit getters have three entries
            // even if the arm lookup, Reload or a later retrieval fails.
            SetDefaultAxesLimits();

            try
            {
                // The first robot arm object on this model's head is used. If none exists the
                // reference stays null and the model never becomes valid.
                var resources = dataService.GetMachineObjects(
                    MachineObjectReference.FromDescription(RobotArmBasic.TypeName), ParameterFragment.DeviceInformation);

                var resource = resources == null ? null : resources.FirstOrDefault(arm => GetRobotResource(arm) == robotResource);
                if (resource != null)
                {
                    robotArmReference = resource.GetReference();
                }

                // Reload may fail or return early. Check IsValid after construction rather than
                // assuming success.
                Reload();
            }
            catch (PalException ex)
            {
                // The exception is swallowed, so construction succeeds with IsValid false.
                logger.ErrorException("Could not get a robot arm reference: ", ex);
            }
        }

        #endregion

        /// <summary>
        /// The head that carries a robot arm object: the one its <c>Side</c> parameter names, else the left head.
        /// </summary>
        public static RobotResources GetRobotResource(IMachineObjectData robotArm)
        {
            var side = robotArm.GetParameter("Side");
            return side != null && "Right".Equals(side.Value) ? RobotResources.RightHead : RobotResources.LeftHead;
        }

        #region Public properties

        /// <summary>
        /// Gets a value indicating whether [this instance is valid].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [this instance is valid]; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Determines whether a tool is mounted
        /// </summary>
        /// <returns>true if tool mounted otherwie if not
        /// </returns>
        public bool IsToolMounted
        {
            // Depends on the last Reload or ReloadTool. Both clear the tool first, so a failed
            // read reports no tool mounted.
            get { return CurrentMountedTool != null; }
        }

        /// <summary>
        /// Gets the robot arm reference.
        /// </summary>
        /// <value>The robot arm reference.</value>
        public MachineObjectReference RobotArmReference
        {
            get { return this.robotArmReference; }
        }

        /// <summary>
        /// Gets the current tool instance.
        /// </summary>
        /// <value>The current tool.</value>
        public IMachineObjectData CurrentMountedTool { get; private set; }

        /// <summary>
        /// Gets the axis instance for a specified axis.
        /// </summary>
        /// <param name="axis">Robot axis.</param>
        /// <returns>Axis Object
        /// </returns>
        public IMachineObjectData GetAxis(RobotAxis axis)
        {
            IMachineObjectData axisResult = null;
            // Any axis other than X, Y, Z or W returns null. A drive that was never loaded also
            // returns null.
            switch (axis)
            {
                case RobotAxis.X:
                    axisResult = driveX;
                    break;
                case RobotAxis.Y:
                    axisResult = driveY;
                    break;
                case RobotAxis.Z:
                    axisResult = driveZ;
                    break;
                case RobotAxis.W:
                    axisResult = driveW;
					break;
            }

            return axisResult;
        }

        /// <summary>
        /// Gets the upper axes limit.
        /// </summary>
        /// <value>The upper axes limit.</value>
        public Vector UpperAxesLimit
        {
            get
            {
                // Reads three entries in X, Y, Z order.
                return new Vector(upperAxisLimits[0], upperAxisLimits[1], upperAxisLimits[2]);
            }
        }

        /// <summary>
        /// Gets the lower axes limit.
        /// </summary>
        /// <value>The lower axes limt.</value>
        public Vector LowerAxesLimit
        {
            get
            {
                return new Vector(lowerAxisLimits[0], lowerAxisLimits[1], lowerAxisLimits[2]);
            }
        }

        /// <summary>
        /// Gets the upper axis limit.
        /// </summary>
        /// <returns> The Quantity value of axis limit</returns>
        public Quantity GetUpperAxisLimit(RobotAxis axis)
        {
            // Returns 0 m when the list is empty or for an axis with no limit, such as W.
            var axisLimit = new Quantity(0.0, "m");
            if (upperAxisLimits.Count != 0)
            {
                switch (axis)
                {
                    case RobotAxis.X:
                        axisLimit = upperAxisLimits[0];
                        break;
                    case RobotAxis.Y:
                        axisLimit = upperAxisLimits[1];
                        break;
                    case RobotAxis.Z:
                        axisLimit = upperAxisLimits[2];
                        break;
			    }
            }

            return axisLimit;
        }

        /// <summary>
        /// Gets the lower axis limit.
        /// </summary>
        public Quantity GetLowerAxisLimit(RobotAxis axis)
        {
            // Returns 0 m when the list is empty or for an axis with no limit, such as W.
            var axisLimit = new Quantity(0.0, "m");
            if (lowerAxisLimits.Count != 0)
            {
                switch (axis)
                {
                    case RobotAxis.X:
                        axisLimit = lowerAxisLimits[0];
                        break;
                    case RobotAxis.Y:
                        axisLimit = lowerAxisLimits[1];
                        break;
                    case RobotAxis.Z:
                        axisLimit = lowerAxisLimits[2];
                        break;
			    }
            }

            return axisLimit;
        }

        /// <summary>
        /// Gets the height below which the robot arm will not be moved during automated tasks.
        /// </summary>
        /// <value>The height of the minimum retraction.</value>
        public Quantity MinRetractionHeight { get; private set; }

        /// <summary>
        /// Gets the reference point of the robot arm (its parameter ReferencePoint), or null.
        /// </summary>
        public MachineObjectReference ReferencePointReference
        {
            get { return robotArm.GetParameter("ReferencePoint").Value as MachineObjectReference; }
        }

        /// <summary>
        /// Gets the taught position of the reference point.
        /// </summary>
        public Vector TeachingReference
        {
            get { return dataService.GetMachineObject(ReferencePointReference, ParameterFragment.All).TeachPoints.First(); }
        }

        /// <summary>
        /// Gets the robot arm.
        /// </summary>
        /// <returns>Robot Arm Object</returns>
        public IMachineObjectData GetRobotArm()
        {
            return robotArm;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Invalidates this model.
        /// </summary>
        public void Invalidate()
        {
            IsValid = false;
        }

        /// <summary>
        /// Reloads this model all properties will be re-read from device
        /// and machine service.
        /// </summary>
        public void Reload()
        {
            try
            {
                // Reset state first, so an early return or an exception leaves the model invalid
                // with no tool.
                IsValid = false;
                CurrentMountedTool = null;

                if (this.robotArmReference != null)
                {
                    this.robotArm =
                        dataService.GetMachineObject(robotArmReference,
                                                          ParameterFragment.Children).ToModelObject
                            <RobotArmBasic>();

                    if (robotArm == null)
                    {
                        return;
                    }
                    // Example: a device minimum retraction height of 10 cm gives 9.5 cm, because
                    // of the 0.5 cm offset.
                    this.MinRetractionHeight = robotArm.MinRetrHeight.QuantityValue - retractionHeightOffset;

                    // Children are matched by description name. A drive absent from the list keeps
                    // its previously loaded instance.
                    foreach (MachineObjectReference child in this.robotArm.Children)
                    {
                        if (child.DescriptionName.Equals(DriveX.TypeName))
                        {
                            this.driveX = dataService.GetMachineObject(child,
                                                                            ParameterFragment.
                                                                                DeviceInformation).ToModelObject
                                <DriveX>();
                        }
                        else if (child.DescriptionName.Equals(DriveY.TypeName))
                        {
                            this.driveY = dataService.GetMachineObject(child,
                                                                            ParameterFragment.
                                                                                DeviceInformation).ToModelObject
                                <DriveY>();
                        }
                        else if (child.DescriptionName.Equals(DriveZBasic.TypeName))
                        {
                            this.driveZ = dataService.GetMachineObject(child,
                                                                            ParameterFragment.
                                                                                DeviceInformation).ToModelObject
                                <DriveZBasic>();
                        }
                        else if (child.DescriptionName.Equals(DriveWBasic.TypeName))
                        {
                            // W and the adapter are read with their children, because the
                            // adapter's children are searched for the tool.
                            this.driveW = dataService.GetMachineObject(child,
                                                                            ParameterFragment.
                                                                                Children).ToModelObject
                                <DriveWBasic>();
                        }
                        else if (child.DescriptionName.Equals(AdapterControl.TypeName))
                        {
                            this.adapterControl = dataService.GetMachineObject(child,
                                                                            ParameterFragment.
                                                                                Children).ToModelObject
                                <AdapterControl>();
                            if (this.adapterControl != null)
                            {
                                foreach (var adapterChild in this.adapterControl.Children)
                                {
                                    var description = dataService.GetMachineObjectDescription(adapterChild.DescriptionName);
                                    // The first adapter child that has the ITool capability is
                                    // taken as the mounted tool. Later children are ignored.
                                    if (description != null && description.HasCapability("ITool"))
                                    {
                                        this.CurrentMountedTool = dataService.GetMachineObject(adapterChild,
                                                                ParameterFragment.Children);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Reached only when the arm object was read. A null arm reference leaves
                    // IsValid false.
                    IsValid = true;
                }
            }
            catch (PalException ex)
            {
                logger.ErrorException("Could not reload robotArm model. ", ex);
                this.IsValid = false;
            }
        }

        /// <summary>
        /// Reloads the mounted tool on the robot arm.
        /// </summary>
        public void ReloadTool()
        {
            try
            {
                // Cleared up front, so failure paths report no mounted tool.
                CurrentMountedTool = null;

                if (this.robotArmReference != null)
                {
                    // Read with its children, as Reload reads it, because the arm's Children list
                    // is then searched for the adapter.
                    var robotArmData = dataService.GetMachineObject(this.robotArmReference, ParameterFragment.Children);
                    if (robotArmData != null)
                    {
                        this.robotArm = robotArmData.ToModelObject<RobotArmBasic>();
                        if (robotArm.Children.Count() > 0)
                        {
                            var adapterReference = robotArm.Children.FirstOrDefault(x => x.DescriptionName.Equals(AdapterControl.TypeName));
                            if (adapterReference != null)
                            {
                                var adapterControlData = dataService.GetMachineObject(adapterReference, ParameterFragment.Children);
                                if (adapterControlData != null)
                                {
                                    this.adapterControl = adapterControlData.ToModelObject<AdapterControl>();
                                    foreach (var adapterChild in this.adapterControl.Children)
                                    {
                                        var description = dataService.GetMachineObjectDescription(adapterChild.DescriptionName);
                                        if (description != null && description.HasCapability("ITool"))
                                        {
                                            this.CurrentMountedTool = dataService.GetMachineObject(adapterChild,
                                                                    ParameterFragment.Children);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The arm could not be read, so the cached drives are no longer trusted.
                        this.IsValid = false;
                    }
                }
            }
            catch (PalException ex)
            {
                logger.ErrorException("Error getting mounted tool. ", ex);
                this.IsValid = false;
            }
        }

        /// <summary>
        /// Gets the upper and lower axes limits.
        /// </summary>
        public void RetrieveAxesLimits()
        {
            // The drive fields are set only by a successful Reload. Skipping the call when invalid
            // avoids dereferencing them.
            if (!this.IsValid)
            {
                return;
            }

            try
            {
                // Lists are rebuilt by appending in X, Y, Z order, which the index-based getters
                // rely on.
                this.lowerAxisLimits.Clear();
                this.upperAxisLimits.Clear();

                this.driveX =
                   dataService.GetMachineObject(this.driveX.GetReference(), ParameterFragment.Parameters).ToModelObject
                       <DriveX>();

                if (this.driveX != null)
                {
                    upperAxisLimits.Add(this.driveX.UpperAxisLimit.QuantityValue);
                    lowerAxisLimits.Add(this.driveX.LowerAxisLimit.QuantityValue);
                }

                this.driveY =
                 dataService.GetMachineObject(this.driveY.GetReference(), ParameterFragment.Parameters).ToModelObject
                     <DriveY>();

                if (driveY != null)
                {
                    upperAxisLimits.Add(this.driveY.UpperAxisLimit.QuantityValue);
                    lowerAxisLimits.Add(this.driveY.LowerAxisLimit.QuantityValue);
                }

                this.driveZ =
                   dataService.GetMachineObject(this.driveZ.GetReference(),ParameterFragment.Parameters).
                       ToModelObject
                       <DriveZBasic>();

                if (this.driveZ != null)
                {
                    upperAxisLimits.Add(this.driveZ.UpperAxisLimit.QuantityValue);
                    lowerAxisLimits.Add(this.driveZ.LowerAxisLimit.QuantityValue);
                }

                // A drive that read back as null would shift the axes, so the fixed defaults are
                // used then, as on a service error.
                if (upperAxisLimits.Count < 3)
                {
                    SetDefaultAxesLimits();
                }
            }
            catch (PalException ex)
            {
                logger.ErrorException("Couold not retrieve axis limits. ", ex);
                // On a service error, fall back to the fixed defaults instead of leaving partially
                // filled lists.
                SetDefaultAxesLimits();
            }
        }

        /// <summary>
        /// Fallback limits: lower 0 m on each axis; upper 1.5 m for X and 1.0 m for Y and Z.
        /// </summary>
        private void SetDefaultAxesLimits()
        {
            this.lowerAxisLimits.Clear();
            this.lowerAxisLimits.Add(new Quantity(0.0, "m"));
            this.lowerAxisLimits.Add(new Quantity(0.0, "m"));
            this.lowerAxisLimits.Add(new Quantity(0.0, "m"));

            this.upperAxisLimits.Clear();
            this.upperAxisLimits.Add(new Quantity(1.5, "m"));
            this.upperAxisLimits.Add(new Quantity(1.0, "m"));
            this.upperAxisLimits.Add(new Quantity(1.0, "m"));
        }

        /// <summary>
        /// Retrieves the flags for calibration and homing for each axis.
        /// </summary>
        public void RetrieveCalibrationAndHomingFlags()
        {
            // Flags are refreshed only for a valid model. Otherwise all flags are cleared, so the
            // arm reads as neither calibrated nor homed.
            if (this.IsValid)
            {
                try
                {
                    this.driveX =
                        dataService.GetMachineObject(this.driveX.GetReference(),
                                                          ParameterFragment.Parameters).ToModelObject
                            <DriveX>();
                    if (this.driveX != null)
                    {
                        this.isCalibrated[0] = this.driveX.IsCalibrated.Value;
                        this.isHomed[0] = this.driveX.IsHomed.Value;
                    }

                    this.driveY =
                     dataService.GetMachineObject(this.driveY.GetReference(),
                                                      ParameterFragment.Parameters).ToModelObject
                         <DriveY>();

                    if (this.driveY != null)
                    {
                        this.isCalibrated[1] = this.driveY.IsCalibrated.Value;
                        this.isHomed[1] = this.driveY.IsHomed.Value;
                    }

                    this.driveZ =
                       dataService.GetMachineObject(this.driveZ.GetReference(),
                                                       ParameterFragment.Parameters).
                           ToModelObject
                           <DriveZBasic>();
                    if (this.driveZ != null)
                    {
                        this.isCalibrated[2] = this.driveZ.IsCalibrated.Value;
                        this.isHomed[2] = this.driveZ.IsHomed.Value;
                    }
                }
                catch (PalException ex)
                {
                    // Any read failure clears every axis flag, even axes already read successfully
                    // in this call.
                    logger.ErrorException("Could not retrieve calibration flags. ", ex);
                    this.isCalibrated[0] = false;
                    this.isCalibrated[1] = false;
                    this.isCalibrated[2] = false;

                    this.isHomed[0] = false;
                    this.isHomed[1] = false;
                    this.isHomed[2] = false;
                }
            }
            else
            {
                this.isCalibrated[0] = false;
                this.isCalibrated[1] = false;
                this.isCalibrated[2] = false;

                this.isHomed[0] = false;
                this.isHomed[1] = false;
                this.isHomed[2] = false;
            }
        }

        /// <summary>
        /// Indicates whether the robot arm is fully calibrated.
        /// </summary>
        public bool IsRobotArmCalibrated
        {
            get
            {
                // True only when X, Y and Z are all calibrated. W is not considered.
                return this.isCalibrated.All(x => x);
            }
        }

        /// <summary>
        /// Indicates whether the robot arm is fully homed.
        /// </summary>
        public bool IsRobotArmHomed
        {
            get
            {
                return this.isHomed.All(x => x);
            }
        }

        /// <summary>
        /// Sets the calibration flag for an axis.
        /// </summary>
        /// <param name="axis">The axis.</param>
        /// <param name="value">if set to <c>True</c> axis is calibrated, 
        /// <c>False</c> otherwise.</param>
        public void SetCalibrationFlag(IMachineObjectData axis, bool value)
        {
            try
            {
                if (axis == null)
                {
                    throw new ArgumentNullException("axis");
                }

                // The change is applied to an update object and then saved through the data
                // service. Callers must reload or re-read the flags to see the new value.
                var axisUpdate = axis.CreateUpdateObject();

                axisUpdate.SetValue("IsCalibrated", value);
                this.dataService.SaveMachineObject(axisUpdate);
            }
            catch (PalException ex)
            {
                logger.ErrorException("Error while saving calibration flag: ", ex);
                // Logged and rethrown, so the caller decides how to report a failed save.
                throw;
            }
        }

        /// <summary>
        /// Sets the tool EEPROM access flag.
        /// </summary>
        public void SetToolAccessFlag(bool value)
        {
            try
            {
                if (this.adapterControl != null)
                {
                    // The update is built from the cached adapter. Call ReloadTool or Reload first
                    // for current data.
                    var adapterUpdate = this.adapterControl.CreateUpdateObject().ToModelObject<AdapterControl>();
                    adapterUpdate.ToolEepromAccess.Value = value;
                    this.dataService.SaveMachineObject(adapterUpdate);
                }
                else
                {
                    // Without an adapter there is nothing to write. The model is marked invalid
                    // and no exception is raised.
                    this.IsValid = false;
                }
            }
            catch (PalException ex)
            {
                logger.ErrorException("Error while saving calibration flag: ", ex);
                // Logged and rethrown, so the caller sees the failed save.
                throw;
            }
        }
        #endregion
    }
}
