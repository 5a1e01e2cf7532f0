namespace SelbeVio
{
    /// <summary>
    /// What a device supports, per report and per setting (the names match the settings they
    /// gate). A device whose firmware version is not known yet (undefined) supports nothing; a
    /// known device supports every report and setting, and the transport-bound features (the
    /// HID report layout, sub-ids, acknowledgements, HID detach) only over HID. The flags are
    /// read from the device each time, so they follow its version and connection.
    /// </summary>
    public class SelbeVioSupports
    {
        private readonly ISelbeVioDevice device;

        public SelbeVioSupports(ISelbeVioDevice device)
        {
            this.device = device;
        }

        private bool IsKnownDevice => device != null && device.Version != null && !device.Version.IsUndefined;

        private bool IsHid => IsKnownDevice && device.ConnectionType == ConnectionType.HID;

        /// <summary>The device acknowledges feature-report writes and sub-id reads with a setup input report.</summary>
        public bool Acknowledge => IsHid;

        public bool ActiveModeFrameTime => IsKnownDevice;

        public bool ActiveModeLedBrightness => IsKnownDevice;

        public bool AllowTouchInRegion => IsKnownDevice;

        public bool AuxiliaryPortData => IsKnownDevice;

        public bool BITData => IsKnownDevice;

        public bool CalibrationData => IsKnownDevice;

        public bool CalibrationDataEx => IsKnownDevice;

        public bool CalibrationPeriod => IsKnownDevice;

        public bool ComPassThroughData => IsKnownDevice;

        public bool CompilerOptions => IsKnownDevice;

        public bool DataInjection => IsKnownDevice;

        public bool DataVisualization => IsKnownDevice;

        public bool EraserEnable => IsKnownDevice;

        public bool EraserMaximumArea => IsKnownDevice;

        public bool EraserMinimumArea => IsKnownDevice;

        public bool EraserShadowMaximumArea => IsKnownDevice;

        public bool EraserShadowMinimumArea => IsKnownDevice;

        public bool FilterDepth => IsKnownDevice;

        public bool FilterSize => IsKnownDevice;

        /// <summary>Feature reports that carry settings use the 64-byte Output report length.</summary>
        public bool HIDBuffer64Bytes => IsHid;

        /// <summary>The device can be told to detach into its DFU bootloader over HID.</summary>
        public bool HidDetach => IsHid;

        public bool HoverThreshold => IsKnownDevice;

        public bool IRFrequency => IsKnownDevice;

        public bool IdleModeFrameTime => IsKnownDevice;

        public bool IdleModeLedBrightness => IsKnownDevice;

        public bool IdleModeTimeUntilIdle => IsKnownDevice;

        public bool MacTransformEnable => IsKnownDevice;

        public bool MaximumShadow => IsKnownDevice;

        public bool MinimumShadow => IsKnownDevice;

        public bool MouseDataEnable => IsKnownDevice;

        public bool MouseDeadband => IsKnownDevice;

        public bool MouseMode => IsKnownDevice;

        public bool MouseMoveTrackModeEnable => IsKnownDevice;

        public bool MousePipeEnable => IsKnownDevice;

        public bool MouseRightClickEnable => IsKnownDevice;

        public bool MouseRightClickSensitivity => IsKnownDevice;

        public bool NewTouchDelay => IsKnownDevice;

        public bool PeekPokeData => IsKnownDevice;

        public bool PowerMode => IsKnownDevice;

        public bool PowerModeData => IsKnownDevice;

        public bool RecoverySpeed => IsKnownDevice;

        public bool Region1 => IsKnownDevice;

        public bool Region2 => IsKnownDevice;

        public bool Region3 => IsKnownDevice;

        public bool Region4 => IsKnownDevice;

        public bool RegionsMaskData => IsKnownDevice;

        public bool RevisionNumber => IsKnownDevice;

        public bool RevisionNumberData => IsKnownDevice;

        public bool ScreenMaskData => IsKnownDevice;

        public bool ScreenOrientation => IsKnownDevice;

        public bool SelbeVioTouchDataEnable => IsKnownDevice;

        public bool SelbeVioTouchPipeEnable => IsKnownDevice;

        public bool SeparationThreshold => IsKnownDevice;

        public bool SerialNumber => IsKnownDevice;

        public bool SerialNumberData => IsKnownDevice;

        public bool StylusData => IsKnownDevice;

        public bool StylusEnable => IsKnownDevice;

        public bool StylusMaximumArea => IsKnownDevice;

        public bool StylusMinimumArea => IsKnownDevice;

        public bool StylusPalmRejectionRadius => IsKnownDevice;

        public bool StylusShadowMaximumArea => IsKnownDevice;

        public bool StylusShadowMinimumArea => IsKnownDevice;

        public bool StylusShadowsData => IsKnownDevice;

        public bool StylusUpThreshold => IsKnownDevice;

        /// <summary>Reads go through the Output / SubID request prefix.</summary>
        public bool SubId => IsHid;

        public bool ToggleDebugLED => IsKnownDevice;

        public bool TouchConfidence => IsKnownDevice;

        public bool TouchModesData => IsKnownDevice;

        public bool TouchRejectEnable => IsKnownDevice;

        public bool TouchRejectMaxAreaFullScreen => IsKnownDevice;

        public bool TouchRejectMaximumArea => IsKnownDevice;

        public bool TouchRejectMinimumArea => IsKnownDevice;

        public bool TouchTransformData => IsKnownDevice;

        public bool Transform => IsKnownDevice;

        public bool TransformMode => IsKnownDevice;

        public bool UsbBootDelay => IsKnownDevice;

        public bool VirtualButtonData => IsKnownDevice;

        /// <summary>Each virtual button has its own sub-id, so no extra button id byte is sent.</summary>
        public bool VirtualButtonSingleSubId => IsHid;

        public bool WaterRejectAmount => IsKnownDevice;

        public bool WaterRejectMode => IsKnownDevice;

        public bool WaterReportData => IsKnownDevice;

        public bool WaterShadowMaximumArea => IsKnownDevice;

        public bool WaterShadowMinimumArea => IsKnownDevice;

        public bool WindowsTouchDataEnable => IsKnownDevice;

        public bool WindowsTouchPipeEnable => IsKnownDevice;
    }
}
