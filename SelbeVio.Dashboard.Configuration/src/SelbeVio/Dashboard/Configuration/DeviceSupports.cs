/*
 * Holds one boolean flag for each device capability and publishes every change through ReactiveUI,
 * so bound observers see each flag as it flips. The flags start false, or, when the instance is
 * built in design mode, all start true except TestFeatureReport. Update copies each flag from the
 * Supports object of the given device, or clears them all when the device or its Supports is null.
 * Property writes go through SetProperty, which raises notifications only for flags whose value
 * actually differs, so repeated Update calls with an unchanged device raise nothing.
 */
using System.Runtime.CompilerServices;
using ReactiveUI;

namespace SelbeVio.Dashboard.Configuration
{
    /// <summary>
    /// Each capability is a private bool field paired with a public property that has a private
    /// setter. After construction, only Update changes the flags. As a ReactiveObject, the class
    /// raises PropertyChanging and PropertyChanged for each property whose value changes.
    /// </summary>
    public class DeviceSupports : ReactiveObject
    {
        /// <summary>
        /// With designMode false, the default, nothing is assigned and every flag keeps the bool
        /// default of false until Update runs. Passing true gives an instance that reports nearly
        /// every capability without any device attached.
        /// </summary>
        public DeviceSupports(bool designMode = false)
        {
            // Only the design-mode path does any work; the normal path leaves every field false.
            if (designMode)
            {
                // Backing fields are written directly rather than through the properties, so no
                // change notifications are raised here, and nothing can have subscribed during
                // construction anyway.
                mAuxiliaryPortData = true;
                mCalibrationData = true;
                mUsbBootDelay = true;
                mNewTouchDelay = true;
                mSeparationThreshold = true;
                mMaximumShadow = true;
                mMinimumShadow = true;
                mFilterSize = true;
                mCalibrationPeriod = true;
                mRecoverySpeed = true;
                mFilterDepth = true;
                mCompilerOptions = true;
                mCalibrationDataEx = true;
                mTouchRejectMaxAreaFullScreen = true;
                mTouchRejectEnable = true;
                mTouchRejectMinimumArea = true;
                mTouchRejectMaximumArea = true;
                mActiveModeLedBrightness = true;
                mActiveModeFrameTime = true;
                mIdleModeTimeUntilIdle = true;
                mIdleModeLedBrightness = true;
                mIdleModeFrameTime = true;
                mPowerModeData = true;
                mPowerMode = true;
                mRegionsMaskData = true;
                mRegion1 = true;
                mRegion2 = true;
                mRegion3 = true;
                mRegion4 = true;
                mRegionAllowedTouch = true;
                mRevisionNumberData = true;
                mRevisionNumber = true;
                mScreenMaskData = true;
                mTouchConfidence = true;
                mSerialNumberData = true;
                mSerialNumber = true;
                mStylusData = true;
                mStylusEnable = true;
                mEraserEnable = true;
                mStylusMaximumArea = true;
                mStylusMinimumArea = true;
                mEraserMaximumArea = true;
                mEraserMinimumArea = true;
                mStylusShadowsData = true;
                mStylusShadowMaximumArea = true;
                mStylusShadowMinimumArea = true;
                mEraserShadowMaximumArea = true;
                mEraserShadowMinimumArea = true;
                mStylusPalmRejectionRadius = true;
                mIRFrequency = true;
                mStylusUpThreshold = true;
                mTouchModesData = true;
                mMouseMode = true;
                mWindowsTouchPipeEnable = true;
                mWindowsTouchDataEnable = true;
                mSelbeVioTouchPipeEnable = true;
                mSelbeVioTouchDataEnable = true;
                mMousePipeEnable = true;
                mMouseDataEnable = true;
                mMouseRightClickEnable = true;
                mMouseMoveTrackModeEnable = true;
                mMouseRightClickSensitivity = true;
                mMouseDeadband = true;
                mHoverThreshold = true;
                mTouchTransformData = true;
                mTransformMode = true;
                mTransform = true;
                mMacTransformEnable = true;
                mScreenOrientation = true;
                mWaterReportData = true;
                mWaterRejectMode = true;
                mWaterRejectAmount = true;
                mWaterShadowMaximumArea = true;
                mWaterShadowMinimumArea = true;
                mVirtualButtonData = true;
                mControlTransferData = true;
                mDataVisualization = true;
                mDataInjectionData = true;
                // mTestFeatureReport is not in this list, so TestFeatureReport stays false even in
                // design mode. A later Update turns any of these true flags back to false where
                // the device reports false, raising one notification per flag.
                mPeekPokeMemory = true;
            }
        }

        #region CAPABILITIES
        /// <summary>
        /// Every capability below has the same shape: a private field holds the value, the getter
        /// reads it, and the private setter routes through SetProperty. Adding a capability takes
        /// the field and property here, a copy line in Update's device branch, a false line in its
        /// reset branch, and a line in the design-mode constructor if it should show there.
        /// </summary>
        private bool mAuxiliaryPortData;
        /// <summary>
        /// True when the last Update saw a device whose Supports reported AuxiliaryPortData. It is
        /// false before any Update unless the instance was built in design mode.
        /// </summary>
        public bool AuxiliaryPortData
        {
            get { return mAuxiliaryPortData; }
            // CallerMemberName hands SetProperty the string AuxiliaryPortData here, so the raised
            // notification names the property rather than the backing field.
            private set { SetProperty(ref mAuxiliaryPortData, value); }
        }

        private bool mCalibrationData;
        /// <summary>
        /// Copied from Supports.CalibrationData. It is independent of CalibrationDataEx, which has
        /// its own field and its own source member.
        /// </summary>
        public bool CalibrationData
        {
            get { return mCalibrationData; }
            private set { SetProperty(ref mCalibrationData, value); }
        }

        private bool mUsbBootDelay;
        /// <summary>
        /// Filled from the same-named Supports member. Like every flag here it is only as current
        /// as the last Update call.
        /// </summary>
        public bool UsbBootDelay
        {
            get { return mUsbBootDelay; }
            private set { SetProperty(ref mUsbBootDelay, value); }
        }

        private bool mNewTouchDelay;
        public bool NewTouchDelay
        {
            get { return mNewTouchDelay; }
            private set { SetProperty(ref mNewTouchDelay, value); }
        }

        private bool mSeparationThreshold;
        /// <summary>
        /// SeparationThreshold, MaximumShadow, MinimumShadow, FilterSize, CalibrationPeriod,
        /// RecoverySpeed and FilterDepth each map one-to-one onto Supports members of the same
        /// name.
        /// </summary>
        public bool SeparationThreshold
        {
            get { return mSeparationThreshold; }
            private set { SetProperty(ref mSeparationThreshold, value); }
        }

        private bool mMaximumShadow;
        public bool MaximumShadow
        {
            get { return mMaximumShadow; }
            private set { SetProperty(ref mMaximumShadow, value); }
        }

        private bool mMinimumShadow;
        public bool MinimumShadow
        {
            get { return mMinimumShadow; }
            private set { SetProperty(ref mMinimumShadow, value); }
        }

        private bool mFilterSize;
        public bool FilterSize
        {
            get { return mFilterSize; }
            private set { SetProperty(ref mFilterSize, value); }
        }

        private bool mCalibrationPeriod;
        public bool CalibrationPeriod
        {
            get { return mCalibrationPeriod; }
            private set { SetProperty(ref mCalibrationPeriod, value); }
        }

        private bool mRecoverySpeed;
        public bool RecoverySpeed
        {
            get { return mRecoverySpeed; }
            private set { SetProperty(ref mRecoverySpeed, value); }
        }

        private bool mFilterDepth;
        public bool FilterDepth
        {
            get { return mFilterDepth; }
            private set { SetProperty(ref mFilterDepth, value); }
        }

        private bool mCompilerOptions;
        /// <summary>
        /// Copied from Supports.CompilerOptions like the others, and cleared to false when no
        /// device is present.
        /// </summary>
        public bool CompilerOptions
        {
            get { return mCompilerOptions; }
            private set { SetProperty(ref mCompilerOptions, value); }
        }

        private bool mCalibrationDataEx;
        /// <summary>
        /// Read from its own Supports.CalibrationDataEx member. Update sets it regardless of
        /// CalibrationData, so either flag can be true while the other is false.
        /// </summary>
        public bool CalibrationDataEx
        {
            get { return mCalibrationDataEx; }
            private set { SetProperty(ref mCalibrationDataEx, value); }
        }

        private bool mTouchRejectMaxAreaFullScreen;
        /// <summary>
        /// The four TouchReject flags are copied one by one. Nothing in this class requires
        /// TouchRejectEnable to be true for the area flags to be true.
        /// </summary>
        public bool TouchRejectMaxAreaFullScreen
        {
            get { return mTouchRejectMaxAreaFullScreen; }
            private set { SetProperty(ref mTouchRejectMaxAreaFullScreen, value); }
        }

        private bool mTouchRejectEnable;
        public bool TouchRejectEnable
        {
            get { return mTouchRejectEnable; }
            private set { SetProperty(ref mTouchRejectEnable, value); }
        }

        private bool mTouchRejectMinimumArea;
        public bool TouchRejectMinimumArea
        {
            get { return mTouchRejectMinimumArea; }
            private set { SetProperty(ref mTouchRejectMinimumArea, value); }
        }

        private bool mTouchRejectMaximumArea;
        public bool TouchRejectMaximumArea
        {
            get { return mTouchRejectMaximumArea; }
            private set { SetProperty(ref mTouchRejectMaximumArea, value); }
        }

        private bool mActiveModeLedBrightness;
        /// <summary>
        /// The active-mode and idle-mode flags are separate fields, each filled from the same-named
        /// Supports member. Observers may see them change one at a time, in Update's assignment
        /// order.
        /// </summary>
        public bool ActiveModeLedBrightness
        {
            get { return mActiveModeLedBrightness; }
            private set { SetProperty(ref mActiveModeLedBrightness, value); }
        }

        private bool mActiveModeFrameTime;
        public bool ActiveModeFrameTime
        {
            get { return mActiveModeFrameTime; }
            private set { SetProperty(ref mActiveModeFrameTime, value); }
        }

        private bool mIdleModeTimeUntilIdle;
        public bool IdleModeTimeUntilIdle
        {
            get { return mIdleModeTimeUntilIdle; }
            private set { SetProperty(ref mIdleModeTimeUntilIdle, value); }
        }

        private bool mIdleModeLedBrightness;
        public bool IdleModeLedBrightness
        {
            get { return mIdleModeLedBrightness; }
            private set { SetProperty(ref mIdleModeLedBrightness, value); }
        }

        private bool mIdleModeFrameTime;
        public bool IdleModeFrameTime
        {
            get { return mIdleModeFrameTime; }
            private set { SetProperty(ref mIdleModeFrameTime, value); }
        }

        private bool mPowerModeData;
        /// <summary>
        /// PowerModeData and PowerMode are separate flags with separate sources; this class does
        /// not derive one from the other.
        /// </summary>
        public bool PowerModeData
        {
            get { return mPowerModeData; }
            private set { SetProperty(ref mPowerModeData, value); }
        }

        private bool mPowerMode;
        public bool PowerMode
        {
            get { return mPowerMode; }
            private set { SetProperty(ref mPowerMode, value); }
        }

        private bool mRegionsMaskData;
        /// <summary>
        /// RegionsMaskData, Region1 through Region4 and RegionAllowedTouch are each copied on their
        /// own. The per-region flags are false when RegionsMaskData is false only if the device's
        /// Supports keeps them consistent.
        /// </summary>
        public bool RegionsMaskData
        {
            get { return mRegionsMaskData; }
            private set { SetProperty(ref mRegionsMaskData, value); }
        }

        private bool mRegion1;
        /// <summary>
        /// Region1 to Region4 map one-to-one onto Supports.Region1 to Supports.Region4.
        /// </summary>
        public bool Region1
        {
            get { return mRegion1; }
            private set { SetProperty(ref mRegion1, value); }
        }

        private bool mRegion2;
        public bool Region2
        {
            get { return mRegion2; }
            private set { SetProperty(ref mRegion2, value); }
        }


        private bool mRegion3;
        public bool Region3
        {
            get { return mRegion3; }
            private set { SetProperty(ref mRegion3, value); }
        }

        private bool mRegion4;
        public bool Region4
        {
            get { return mRegion4; }
            private set { SetProperty(ref mRegion4, value); }
        }
             
        private bool mRegionAllowedTouch;
        /// <summary>
        /// Unlike its neighbours, this flag comes from Supports.AllowTouchInRegion, not from a
        /// member of the same name. Renaming either side means changing the matching line in
        /// Update.
        /// </summary>
        public bool RegionAllowedTouch
        {
            get { return mRegionAllowedTouch; }
            private set { SetProperty(ref mRegionAllowedTouch, value); }
        }

        private bool mRevisionNumberData;
        /// <summary>
        /// RevisionNumberData and RevisionNumber are filled independently from their own Supports
        /// members.
        /// </summary>
        public bool RevisionNumberData
        {
            get { return mRevisionNumberData; }
            private set { SetProperty(ref mRevisionNumberData, value); }
        }

        private bool mRevisionNumber;
        public bool RevisionNumber
        {
            get { return mRevisionNumber; }
            private set { SetProperty(ref mRevisionNumber, value); }
        }

        private bool mScreenMaskData;
        public bool ScreenMaskData
        {
            get { return mScreenMaskData; }
            private set { SetProperty(ref mScreenMaskData, value); }
        }

        private bool mTouchConfidence;
        /// <summary>
        /// Copied from Supports.TouchConfidence and reset with the rest when the device is absent.
        /// </summary>
        public bool TouchConfidence
        {
            get { return mTouchConfidence; }
            private set { SetProperty(ref mTouchConfidence, value); }
        }

        private bool mSerialNumberData;
        /// <summary>
        /// SerialNumberData and SerialNumber follow the same pairing as the revision flags: two
        /// members, two copies, no link between them here.
        /// </summary>
        public bool SerialNumberData
        {
            get { return mSerialNumberData; }
            private set { SetProperty(ref mSerialNumberData, value); }
        }

        private bool mSerialNumber;
        public bool SerialNumber
        {
            get { return mSerialNumber; }
            private set { SetProperty(ref mSerialNumber, value); }
        }

        private bool mStylusData;
        /// <summary>
        /// StylusData heads the stylus and eraser flags that follow. Like the other group flags, it
        /// is copied on its own and does not control their values.
        /// </summary>
        public bool StylusData
        {
            get { return mStylusData; }
            private set { SetProperty(ref mStylusData, value); }
        }

        private bool mStylusEnable;
        /// <summary>
        /// StylusEnable and EraserEnable are separate, so a device may report one without the
        /// other.
        /// </summary>
        public bool StylusEnable
        {
            get { return mStylusEnable; }
            private set { SetProperty(ref mStylusEnable, value); }
        }

        private bool mEraserEnable;
        public bool EraserEnable
        {
            get { return mEraserEnable; }
            private set { SetProperty(ref mEraserEnable, value); }
        }

        private bool mStylusMaximumArea;
        public bool StylusMaximumArea
        {
            get { return mStylusMaximumArea; }
            private set { SetProperty(ref mStylusMaximumArea, value); }
        }
             
        private bool mStylusMinimumArea;
        public bool StylusMinimumArea
        {
            get { return mStylusMinimumArea; }
            private set { SetProperty(ref mStylusMinimumArea, value); }
        }
             
        private bool mEraserMaximumArea;
        public bool EraserMaximumArea
        {
            get { return mEraserMaximumArea; }
            private set { SetProperty(ref mEraserMaximumArea, value); }
        }

        private bool mEraserMinimumArea;
        public bool EraserMinimumArea
        {
            get { return mEraserMinimumArea; }
            private set { SetProperty(ref mEraserMinimumArea, value); }
        }

        private bool mStylusShadowsData;
        /// <summary>
        /// StylusShadowsData and the four shadow area flags after it are independent copies, in the
        /// same way as the stylus and eraser area flags above.
        /// </summary>
        public bool StylusShadowsData
        {
            get { return mStylusShadowsData; }
            private set { SetProperty(ref mStylusShadowsData, value); }
        }

        private bool mStylusShadowMaximumArea;
        public bool StylusShadowMaximumArea
        {
            get { return mStylusShadowMaximumArea; }
            private set { SetProperty(ref mStylusShadowMaximumArea, value); }
        }

        private bool mStylusShadowMinimumArea;
        public bool StylusShadowMinimumArea
        {
            get { return mStylusShadowMinimumArea; }
            private set { SetProperty(ref mStylusShadowMinimumArea, value); }
        }

        private bool mEraserShadowMaximumArea;
        public bool EraserShadowMaximumArea
        {
            get { return mEraserShadowMaximumArea; }
            private set { SetProperty(ref mEraserShadowMaximumArea, value); }
        }
             
        private bool mEraserShadowMinimumArea;
        public bool EraserShadowMinimumArea
        {
            get { return mEraserShadowMinimumArea; }
            private set { SetProperty(ref mEraserShadowMinimumArea, value); }
        }

        private bool mStylusPalmRejectionRadius;
        /// <summary>
        /// StylusPalmRejectionRadius, IRFrequency and StylusUpThreshold each mirror the Supports
        /// member of the same name.
        /// </summary>
        public bool StylusPalmRejectionRadius
        {
            get { return mStylusPalmRejectionRadius; }
            private set { SetProperty(ref mStylusPalmRejectionRadius, value); }
        }

        private bool mIRFrequency;
        public bool IRFrequency
        {
            get { return mIRFrequency; }
            private set { SetProperty(ref mIRFrequency, value); }
        }

        private bool mStylusUpThreshold;
        public bool StylusUpThreshold
        {
            get { return mStylusUpThreshold; }
            private set { SetProperty(ref mStylusUpThreshold, value); }
        }

        private bool mTouchModesData;
        /// <summary>
        /// TouchModesData heads the mouse and pipe flags below; it is copied separately and does
        /// not gate them.
        /// </summary>
        public bool TouchModesData
        {
            get { return mTouchModesData; }
            private set { SetProperty(ref mTouchModesData, value); }
        }

        private bool mMouseMode;
        public bool MouseMode
        {
            get { return mMouseMode; }
            private set { SetProperty(ref mMouseMode, value); }
        }

        private bool mWindowsTouchPipeEnable;
        /// <summary>
        /// The Windows, SelbeVio and Mouse flags come in pipe and data pairs. Each half of a pair
        /// is read separately, so any combination of the two can occur.
        /// </summary>
        public bool WindowsTouchPipeEnable
        {
            get { return mWindowsTouchPipeEnable; }
            private set { SetProperty(ref mWindowsTouchPipeEnable, value); }
        }

        private bool mWindowsTouchDataEnable;
        public bool WindowsTouchDataEnable
        {
            get { return mWindowsTouchDataEnable; }
            private set { SetProperty(ref mWindowsTouchDataEnable, value); }
        }

        private bool mSelbeVioTouchPipeEnable;
        public bool SelbeVioTouchPipeEnable
        {
            get { return mSelbeVioTouchPipeEnable; }
            private set { SetProperty(ref mSelbeVioTouchPipeEnable, value); }
        }

        private bool mSelbeVioTouchDataEnable;
        public bool SelbeVioTouchDataEnable
        {
            get { return mSelbeVioTouchDataEnable; }
            private set { SetProperty(ref mSelbeVioTouchDataEnable, value); }
        }

        private bool mMousePipeEnable;
        public bool MousePipeEnable
        {
            get { return mMousePipeEnable; }
            private set { SetProperty(ref mMousePipeEnable, value); }
        }

        private bool mMouseDataEnable;
        public bool MouseDataEnable
        {
            get { return mMouseDataEnable; }
            private set { SetProperty(ref mMouseDataEnable, value); }
        }

        private bool mMouseRightClickEnable;
        /// <summary>
        /// The right-click, move-track, sensitivity and deadband flags for the mouse are one-to-one
        /// copies with no dependency on MouseMode.
        /// </summary>
        public bool MouseRightClickEnable
        {
            get { return mMouseRightClickEnable; }
            private set { SetProperty(ref mMouseRightClickEnable, value); }
        }

        private bool mMouseMoveTrackModeEnable;
        public bool MouseMoveTrackModeEnable
        {
            get { return mMouseMoveTrackModeEnable; }
            private set { SetProperty(ref mMouseMoveTrackModeEnable, value); }
        }

        private bool mMouseRightClickSensitivity;
        public bool MouseRightClickSensitivity
        {
            get { return mMouseRightClickSensitivity; }
            private set { SetProperty(ref mMouseRightClickSensitivity, value); }
        }

        private bool mMouseDeadband;
        public bool MouseDeadband
        {
            get { return mMouseDeadband; }
            private set { SetProperty(ref mMouseDeadband, value); }
        }

        private bool mHoverThreshold;
        /// <summary>
        /// Mirrors Supports.HoverThreshold and is cleared with the rest on reset.
        /// </summary>
        public bool HoverThreshold
        {
            get { return mHoverThreshold; }
            private set { SetProperty(ref mHoverThreshold, value); }
        }

        private bool mTouchTransformData;
        /// <summary>
        /// TouchTransformData is copied separately from TransformMode, Transform,
        /// MacTransformEnable and ScreenOrientation below.
        /// </summary>
        public bool TouchTransformData
        {
            get { return mTouchTransformData; }
            private set { SetProperty(ref mTouchTransformData, value); }
        }

        private bool mTransformMode;
        /// <summary>
        /// TransformMode and Transform are distinct flags with distinct sources, though their names
        /// overlap.
        /// </summary>
        public bool TransformMode
        {
            get { return mTransformMode; }
            private set { SetProperty(ref mTransformMode, value); }
        }
        
        private bool mTransform;
        public bool Transform
        {
            get { return mTransform; }
            private set { SetProperty(ref mTransform, value); }
        }

        private bool mMacTransformEnable;
        public bool MacTransformEnable
        {
            get { return mMacTransformEnable; }
            private set { SetProperty(ref mMacTransformEnable, value); }
        }

        private bool mScreenOrientation;
        public bool ScreenOrientation
        {
            get { return mScreenOrientation; }
            private set { SetProperty(ref mScreenOrientation, value); }
        }

        private bool mWaterReportData;
        /// <summary>
        /// WaterReportData and the water reject and shadow flags after it are filled one-to-one
        /// from Supports.
        /// </summary>
        public bool WaterReportData
        {
            get { return mWaterReportData; }
            private set { SetProperty(ref mWaterReportData, value); }
        }

        private bool mWaterRejectMode;
        public bool WaterRejectMode
        {
            get { return mWaterRejectMode; }
            private set { SetProperty(ref mWaterRejectMode, value); }
        }

        private bool mWaterRejectAmount;
        public bool WaterRejectAmount
        {
            get { return mWaterRejectAmount; }
            private set { SetProperty(ref mWaterRejectAmount, value); }
        }

        private bool mWaterShadowMaximumArea;
        public bool WaterShadowMaximumArea
        {
            get { return mWaterShadowMaximumArea; }
            private set { SetProperty(ref mWaterShadowMaximumArea, value); }
        }

        private bool mWaterShadowMinimumArea;
        public bool WaterShadowMinimumArea
        {
            get { return mWaterShadowMinimumArea; }
            private set { SetProperty(ref mWaterShadowMinimumArea, value); }
        }

        private bool mVirtualButtonData;
        /// <summary>
        /// Mirrors Supports.VirtualButtonData.
        /// </summary>
        public bool VirtualButtonData
        {
            get { return mVirtualButtonData; }
            private set { SetProperty(ref mVirtualButtonData, value); }
        }

        private bool mControlTransferData;
        /// <summary>
        /// Filled from Supports.ComPassThroughData rather than from a member named
        /// ControlTransferData.
        /// </summary>
        public bool ControlTransferData
        {
            get { return mControlTransferData; }
            private set { SetProperty(ref mControlTransferData, value); }
        }

        private bool mDataVisualization;
        /// <summary>
        /// Mirrors Supports.DataVisualization.
        /// </summary>
        public bool DataVisualization
        {
            get { return mDataVisualization; }
            private set { SetProperty(ref mDataVisualization, value); }
        }

        private bool mDataInjectionData;
        /// <summary>
        /// The backing field is mDataInjectionData, but notifications carry the property name
        /// DataInjection, because CallerMemberName takes the property's name.
        /// </summary>
        public bool DataInjection
        {
            get { return mDataInjectionData; }
            private set { SetProperty(ref mDataInjectionData, value); }
        }

        private bool mTestFeatureReport;
        /// <summary>
        /// Update sets this to false in both branches and the constructor never sets it, so
        /// TestFeatureReport is always false. It still raises no notifications, since the value
        /// never changes.
        /// </summary>
        public bool TestFeatureReport
        {
            get { return mTestFeatureReport; }
            private set { SetProperty(ref mTestFeatureReport, value); }
        }

        private bool mPeekPokeMemory;
        /// <summary>
        /// Filled from Supports.PeekPokeData, so the property, field and source names all differ
        /// from one another.
        /// </summary>
        public bool PeekPokeMemory
        {
            get { return mPeekPokeMemory; }
            private set { SetProperty(ref mPeekPokeMemory, value); }
        }

        /// <summary>
        /// Brings every flag in line with the given device. Subscribers get one notification for
        /// each flag that changes, in assignment order, and none for flags that already hold the
        /// new value. For example, moving from a device whose StylusData is true to one whose
        /// StylusData is false raises one StylusData notification, while unchanged flags stay
        /// silent.
        /// </summary>
        public void Update(ISelbeVioDevice device)
        {
            // The null-conditional sends both a null device and a device with a null Supports into
            // the same reset path below.
            var supports = device?.Supports;
            if (supports != null)
            {
                // Each line copies one member. Since a few targets read members with different
                // names, a name match between the two sides cannot be assumed when editing this
                // list.
                AuxiliaryPortData = supports.AuxiliaryPortData;
                CalibrationData = supports.CalibrationData;
                UsbBootDelay = supports.UsbBootDelay;
                NewTouchDelay = supports.NewTouchDelay;
                SeparationThreshold = supports.SeparationThreshold;
                MaximumShadow = supports.MaximumShadow;
                MinimumShadow = supports.MinimumShadow;
                FilterSize = supports.FilterSize;
                CalibrationPeriod = supports.CalibrationPeriod;
                RecoverySpeed = supports.RecoverySpeed;
                FilterDepth = supports.FilterDepth;
                CompilerOptions = supports.CompilerOptions;
                CalibrationDataEx = supports.CalibrationDataEx;
                TouchRejectMaxAreaFullScreen = supports.TouchRejectMaxAreaFullScreen;
                TouchRejectEnable = supports.TouchRejectEnable;
                TouchRejectMinimumArea = supports.TouchRejectMinimumArea;
                TouchRejectMaximumArea = supports.TouchRejectMaximumArea;
                ActiveModeLedBrightness = supports.ActiveModeLedBrightness;
                ActiveModeFrameTime = supports.ActiveModeFrameTime;
                IdleModeTimeUntilIdle = supports.IdleModeTimeUntilIdle;
                IdleModeLedBrightness = supports.IdleModeLedBrightness;
                IdleModeFrameTime = supports.IdleModeFrameTime;
                PowerModeData = supports.PowerModeData;
                PowerMode = supports.PowerMode;
                RegionsMaskData = supports.RegionsMaskData;
                Region1 = supports.Region1;
                Region2 = supports.Region2;
                Region3 = supports.Region3;
                Region4 = supports.Region4;
                // RegionAllowedTouch reads AllowTouchInRegion; a copy keyed purely on matching
                // names would skip it.
                RegionAllowedTouch = supports.AllowTouchInRegion;
                RevisionNumberData = supports.RevisionNumberData;
                RevisionNumber = supports.RevisionNumber;
                ScreenMaskData = supports.ScreenMaskData;
                TouchConfidence = supports.TouchConfidence;
                SerialNumberData = supports.SerialNumberData;
                SerialNumber = supports.SerialNumber;
                StylusData = supports.StylusData;
                StylusEnable = supports.StylusEnable;
                EraserEnable = supports.EraserEnable;
                StylusMaximumArea = supports.StylusMaximumArea;
                StylusMinimumArea = supports.StylusMinimumArea;
                EraserMaximumArea = supports.EraserMaximumArea;
                EraserMinimumArea = supports.EraserMinimumArea;
                StylusShadowsData = supports.StylusShadowsData;
                StylusShadowMaximumArea = supports.StylusShadowMaximumArea;
                StylusShadowMinimumArea = supports.StylusShadowMinimumArea;
                EraserShadowMaximumArea = supports.EraserShadowMaximumArea;
                EraserShadowMinimumArea = supports.EraserShadowMinimumArea;
                StylusPalmRejectionRadius = supports.StylusPalmRejectionRadius;
                IRFrequency = supports.IRFrequency;
                StylusUpThreshold = supports.StylusUpThreshold;
                TouchModesData = supports.TouchModesData;
                MouseMode = supports.MouseMode;
                WindowsTouchPipeEnable = supports.WindowsTouchPipeEnable;
                WindowsTouchDataEnable = supports.WindowsTouchDataEnable;
                SelbeVioTouchPipeEnable = supports.SelbeVioTouchPipeEnable;
                SelbeVioTouchDataEnable = supports.SelbeVioTouchDataEnable;
                MousePipeEnable = supports.MousePipeEnable;
                MouseDataEnable = supports.MouseDataEnable;
                MouseRightClickEnable = supports.MouseRightClickEnable;
                MouseMoveTrackModeEnable = supports.MouseMoveTrackModeEnable;
                MouseRightClickSensitivity = supports.MouseRightClickSensitivity;
                MouseDeadband = supports.MouseDeadband;
                HoverThreshold = supports.HoverThreshold;
                TouchTransformData = supports.TouchTransformData;
                TransformMode = supports.TransformMode;
                Transform = supports.Transform;
                MacTransformEnable = supports.MacTransformEnable;
                ScreenOrientation = supports.ScreenOrientation;
                WaterReportData = supports.WaterReportData;
                WaterRejectMode = supports.WaterRejectMode;
                WaterRejectAmount = supports.WaterRejectAmount;
                WaterShadowMaximumArea = supports.WaterShadowMaximumArea;
                WaterShadowMinimumArea = supports.WaterShadowMinimumArea;
                VirtualButtonData = supports.VirtualButtonData;
                // ControlTransferData takes its value from ComPassThroughData.
                ControlTransferData = supports.ComPassThroughData;
                DataVisualization = supports.DataVisualization;
                DataInjection = supports.DataInjection;
                // TestFeatureReport is not read from the device at all; it is pinned to false here
                // as in the reset branch.
                TestFeatureReport = false;
                // PeekPokeMemory takes its value from PeekPokeData.
                PeekPokeMemory = supports.PeekPokeData;
                // Returning here keeps the reset branch below from overwriting the values just
                // copied.
                return;
            }

            // Reached when the device or its Supports is null. Every flag is cleared, including
            // those set true by the design-mode constructor, so no capability from an earlier
            // device or from design mode survives.
            AuxiliaryPortData = false;
            CalibrationData = false;
            UsbBootDelay = false;
            NewTouchDelay = false;
            SeparationThreshold = false;
            MaximumShadow = false;
            MinimumShadow = false;
            FilterSize = false;
            CalibrationPeriod = false;
            RecoverySpeed = false;
            FilterDepth = false;
            CompilerOptions = false;
            CalibrationDataEx = false;
            TouchRejectMaxAreaFullScreen = false;
            TouchRejectEnable = false;
            TouchRejectMinimumArea = false;
            TouchRejectMaximumArea = false;
            ActiveModeLedBrightness = false;
            ActiveModeFrameTime = false;
            IdleModeTimeUntilIdle = false;
            IdleModeLedBrightness = false;
            IdleModeFrameTime = false;
            PowerModeData = false;
            PowerMode = false;
            RegionsMaskData = false;
            Region1 = false;
            Region2 = false;
            Region3 = false;
            Region4 = false;
            RegionAllowedTouch = false;
            RevisionNumberData = false;
            RevisionNumber = false;
            ScreenMaskData = false;
            TouchConfidence = false;
            SerialNumberData = false;
            SerialNumber = false;
            StylusData = false;
            StylusEnable = false;
            EraserEnable = false;
            StylusMaximumArea = false;
            StylusMinimumArea = false;
            EraserMaximumArea = false;
            EraserMinimumArea = false;
            StylusShadowsData = false;
            StylusShadowMaximumArea = false;
            StylusShadowMinimumArea = false;
            EraserShadowMaximumArea = false;
            EraserShadowMinimumArea = false;
            StylusPalmRejectionRadius = false;
            IRFrequency = false;
            StylusUpThreshold = false;
            TouchModesData = false;
            MouseMode = false;
            WindowsTouchPipeEnable = false;
            WindowsTouchDataEnable = false;
            SelbeVioTouchPipeEnable = false;
            SelbeVioTouchDataEnable = false;
            MousePipeEnable = false;
            MouseDataEnable = false;
            MouseRightClickEnable = false;
            MouseMoveTrackModeEnable = false;
            MouseRightClickSensitivity = false;
            MouseDeadband = false;
            HoverThreshold = false;
            TouchTransformData = false;
            TransformMode = false;
            Transform = false;
            MacTransformEnable = false;
            ScreenOrientation = false;
            WaterReportData = false;
            WaterRejectMode = false;
            WaterRejectAmount = false;
            WaterShadowMaximumArea = false;
            WaterShadowMinimumArea = false;
            VirtualButtonData = false;
            ControlTransferData = false;
            DataVisualization = false;
            DataInjection = false;
            TestFeatureReport = false;
            // This is the last flag cleared, so observers that watch PeekPokeMemory see its change
            // only after every other flag has already been updated.
            PeekPokeMemory = false;
        }
        #endregion

        #region Property change helpers
        /// <summary>
        /// A thin wrapper over ReactiveUI's RaiseAndSetIfChanged. CallerMemberName fills
        /// propertyName from the calling property, so setters pass no string and a renamed property
        /// still raises its own name. It is protected, so derived classes can route their own
        /// properties through it.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // RaiseAndSetIfChanged compares with EqualityComparer<T>.Default. When the values
            // differ, it raises PropertyChanging, writes the field through the ref and then raises
            // PropertyChanged. For equal values, it leaves the field alone and raises nothing.
            this.RaiseAndSetIfChanged(ref field, value, propertyName);
        }
        #endregion
    }
}
