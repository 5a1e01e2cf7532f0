/*
 * Exposes single touch-transform and water-rejection settings as individual getters and setters,
 * although the device exchanges each group as one whole record. Getters read the record and pull
 * out one field. Setters read the record, change one field and write the whole record back, so the
 * read must succeed before any write happens. Each setting has a chain of overloads that fills in
 * DefaultTimeout and CancellationToken.None and ends in one virtual (data, timeout, token) method.
 * Synchronous wrappers hand that async call to GetSynchronousValue or SetSynchronousValue and
 * return only an AcknowledgeState.
 */
namespace SelbeVio
{
    internal abstract partial class SelbeVioDeviceShell : ISelbeVioDevice, System.IDisposable
    {
        /// <summary>
        /// Subclasses supply the device read of the water record. Every water getter and setter
        /// below goes through this method, and all the shorter ReadWaterReportDataAsync overloads
        /// forward to it. A failed read must come back as an event whose Failed is true. The
        /// setters rely on that to skip the write, and the getters rely on Successful to decide
        /// whether Data may be touched.
        /// </summary>
        public abstract System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterReportData>> ReadWaterReportDataAsync(int milliSecondsTimeout, System.Threading.CancellationToken token);
        /// <summary>
        /// Subclasses supply the device write of the whole water record. The water setters pass the
        /// record they just read, with one field changed, so every other field is written back with
        /// the value the read returned.
        /// </summary>
        public abstract System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> WriteWaterReportDataAsync(SelbeVio.WaterReportData data, int milliSecondsTimeout, System.Threading.CancellationToken token);
        #region ISelbeVioDevice Members

        #region MacTransformEnable

        /// <summary>
        /// Uses the default timeout and no cancellation. Like every getter here, it reads the whole
        /// touch-transform record just to return one flag.
        /// </summary>
        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetMacTransformEnableAsync()
        {
            return this.GetMacTransformEnableAsync(this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// The token is passed through to the record read, and DefaultTimeout bounds that read.
        /// </summary>
        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetMacTransformEnableAsync(System.Threading.CancellationToken token)
        {
            return this.GetMacTransformEnableAsync(this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetMacTransformEnableAsync(int milliSecondsTimeout)
        {
            return this.GetMacTransformEnableAsync(milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Every shorter GetMacTransformEnableAsync overload ends here. Because this method is
        /// virtual, an override changes all of them at once. The result keeps the read's Id, State
        /// and Retries, so a caller sees the same acknowledgement it would get from reading the
        /// record directly.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetMacTransformEnableAsync(int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            // The flag is not cached, so every call goes to the device, and two calls may see
            // different values if the record changed in between.
            var result = await this.ReadTouchTransformDataAsync(milliSecondsTimeout, token);
            // result.Data is used only on success. On failure the record may not be filled, so the
            // field is never accessed.
            if (result.Successful)
            {
                return new SelbeVio.Events.AcknowledgeEvent<bool>(
                    result.Id, result.State, result.Retries, result.Data.MacTransformEnable);
            }
            // On failure the event is built without a value. The caller must check the
            // acknowledgement before using its data, because the bool it carries is then not a
            // device value.
            return new SelbeVio.Events.AcknowledgeEvent<bool>(
                result.Id, result.State, result.Retries);
        }

        /// <summary>
        /// Blocks on nothing of its own: it passes a lambda around the default-timeout async setter
        /// to SetSynchronousValue. Only the resulting AcknowledgeState reaches the caller, so Id
        /// and Retries are dropped.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState SetMacTransformEnable(bool data)
        {
            return this.SetSynchronousValue(async () =>
            {
                return await this.SetMacTransformEnableAsync(data);
            });
        }

        /// <summary>
        /// Uses DefaultTimeout and CancellationToken.None. The same timeout applies separately to
        /// the read and to the write in the full overload, so the total wait can reach twice that
        /// value.
        /// </summary>
        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetMacTransformEnableAsync(bool data)
        {
            return this.SetMacTransformEnableAsync(data, this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetMacTransformEnableAsync(bool data, System.Threading.CancellationToken token)
        {
            return this.SetMacTransformEnableAsync(data, this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetMacTransformEnableAsync(bool data, int milliSecondsTimeout)
        {
            return this.SetMacTransformEnableAsync(data, milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Read-modify-write. A failed read returns at once with nothing written. A successful read
        /// has MacTransformEnable overwritten and the whole record sent back. Every other field,
        /// such as the matrix, gains, offsets and orientation, is written back exactly as the read
        /// returned it.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetMacTransformEnableAsync(bool data, int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            // The current record must be read first because the write takes the full record.
            // Writing a record holding only this flag would replace the other transform fields
            // with whatever that record held.
            var result = await this.ReadTouchTransformDataAsync(milliSecondsTimeout, token);
            // Returning here keeps the device untouched when the current values are unknown. The
            // caller gets the read's State and Retries, not a write result.
            if (result.Failed)
            {
                return new SelbeVio.Events.AcknowledgeEvent(
                    result.Id, result.State, result.Retries);
            }
            // The read's own Data object is changed in place and passed to the write, so no copy
            // of the record is made here.
            result.Data.MacTransformEnable = data;
            // The token and timeout are used again for the write. Cancelling between the read and
            // the write means the read happened but the change may never reach the device.
            var written = await this.WriteTouchTransformDataAsync(result.Data, milliSecondsTimeout, token);
            // Only the write's acknowledgement is reported. For example, if the read took 2
            // retries and the write 0, the returned Retries is 0.
            return new SelbeVio.Events.AcknowledgeEvent(
                written.Id, written.State, written.Retries);
        }

        #endregion

        #region ScreenOrientation

        /// <summary>
        /// The out value comes from GetSynchronousValue, which receives the default-timeout async
        /// getter. The returned AcknowledgeState shows whether that value came from the device.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState GetScreenOrientation(out SelbeVio.ScreenOrientation data)
        {
            // The generic argument must match the getter's AcknowledgeEvent payload type, here
            // ScreenOrientation.
            return this.GetSynchronousValue<SelbeVio.ScreenOrientation>(async () =>
            {
                return await this.GetScreenOrientationAsync();
            }, out data);
        }

        /// <summary>
        /// Same pattern as the other getters. ScreenOrientation lives in the same touch-transform
        /// record as the matrix and the MacTransformEnable flag.
        /// </summary>
        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.ScreenOrientation>> GetScreenOrientationAsync()
        {
            return this.GetScreenOrientationAsync(this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.ScreenOrientation>> GetScreenOrientationAsync(System.Threading.CancellationToken token)
        {
            return this.GetScreenOrientationAsync(this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.ScreenOrientation>> GetScreenOrientationAsync(int milliSecondsTimeout)
        {
            return this.GetScreenOrientationAsync(milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// All ScreenOrientation getter overloads end here. A successful read yields
        /// result.Data.ScreenOrientation, and a failed one yields an event with no value.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.ScreenOrientation>> GetScreenOrientationAsync(int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            // Shares the record read with the transform getters, so changing how
            // ReadTouchTransformDataAsync behaves affects every touch-transform property in this
            // file.
            var result = await this.ReadTouchTransformDataAsync(milliSecondsTimeout, token);
            if (result.Successful)
            {
                return new SelbeVio.Events.AcknowledgeEvent<SelbeVio.ScreenOrientation>(
                    result.Id, result.State, result.Retries, result.Data.ScreenOrientation);
            }
            return new SelbeVio.Events.AcknowledgeEvent<SelbeVio.ScreenOrientation>(
                result.Id, result.State, result.Retries);
        }

        /// <summary>
        /// Synchronous form of the setter. Only the AcknowledgeState survives, so a failed read and
        /// a failed write look alike to the caller unless the state values differ.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState SetScreenOrientation(SelbeVio.ScreenOrientation data)
        {
            return this.SetSynchronousValue(async () =>
            {
                return await this.SetScreenOrientationAsync(data);
            });
        }

        /// <summary>
        /// Forwards to the full overload with DefaultTimeout and no cancellation.
        /// </summary>
        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetScreenOrientationAsync(SelbeVio.ScreenOrientation data)
        {
            return this.SetScreenOrientationAsync(data, this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetScreenOrientationAsync(SelbeVio.ScreenOrientation data, System.Threading.CancellationToken token)
        {
            return this.SetScreenOrientationAsync(data, this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetScreenOrientationAsync(SelbeVio.ScreenOrientation data, int milliSecondsTimeout)
        {
            return this.SetScreenOrientationAsync(data, milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Read-modify-write of the touch-transform record. Only ScreenOrientation changes, and the
        /// mode, matrix, gains, offsets and MacTransformEnable are written back unchanged.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetScreenOrientationAsync(SelbeVio.ScreenOrientation data, int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            var result = await this.ReadTouchTransformDataAsync(milliSecondsTimeout, token);
            // Nothing is written unless the read succeeded, so a setter can never write a record
            // that was not read from the device.
            if (result.Failed)
            {
                return new SelbeVio.Events.AcknowledgeEvent(
                    result.Id, result.State, result.Retries);
            }
            // The value is stored as given. No range check on the enum happens here.
            result.Data.ScreenOrientation = data;
            // The whole record goes back in one write, so orientation and the other transform
            // fields reach the device together.
            var written = await this.WriteTouchTransformDataAsync(result.Data, milliSecondsTimeout, token);
            return new SelbeVio.Events.AcknowledgeEvent(
                written.Id, written.State, written.Retries);
        }

        #endregion

        #region Transform

        /// <summary>
        /// The out value is typed object and is either an AltTransform or a Matrix3D. The caller
        /// has to test its type, and TransformMode tells which one to expect.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState GetTransform(out object data)
        {
            return this.GetSynchronousValue<object>(async () =>
            {
                return await this.GetTransformAsync();
            }, out data);
        }

        /// <summary>
        /// Uses the default timeout and no cancellation, like every other parameterless overload in
        /// this file.
        /// </summary>
        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<object>> GetTransformAsync()
        {
            return this.GetTransformAsync(this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<object>> GetTransformAsync(System.Threading.CancellationToken token)
        {
            return this.GetTransformAsync(this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<object>> GetTransformAsync(int milliSecondsTimeout)
        {
            return this.GetTransformAsync(milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// The record holds two sets of transform fields: gain/offset values and nine matrix
        /// entries. TransformMode picks which set becomes the returned object. The other set stays
        /// in the record untouched and is not returned.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<object>> GetTransformAsync(int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            var result = await this.ReadTouchTransformDataAsync(milliSecondsTimeout, token);
            // On failure no object is built, so a caller testing the type of Data finds no
            // transform.
            if (result.Failed)
            {
                return new SelbeVio.Events.AcknowledgeEvent<object>(
                    result.Id, result.State, result.Retries);
            }
            // Declared as object so that either branch can assign to it. Boxing happens when a
            // value type such as Matrix3D is stored here.
            object transform;
            // True selects the gain/offset form. For example, after SetTransformModeAsync(true) on
            // a record that held only matrix values, this branch returns whatever gain and offset
            // fields the record already had.
            if (result.Data.TransformMode)
            {
                // Only the four gain and offset values are copied, with the X and Y fields mapped
                // one to one from the TouchPosition fields.
                transform = new SelbeVio.Models.AltTransform
                {
                    GainX = result.Data.TouchPositionGainX,
                    GainY = result.Data.TouchPositionGainY,
                    OffsetX = result.Data.TouchPositionOffsetX,
                    OffsetY = result.Data.TouchPositionOffsetY
                };
            }
            else
            {
                // Only the nine entries M11 to M33 are copied from the record. The object
                // initializer does not set the fourth row or column here.
                transform = new System.Windows.Media.Media3D.Matrix3D
                {
                    M11 = result.Data.M11,
                    M12 = result.Data.M12,
                    M13 = result.Data.M13,
                    M21 = result.Data.M21,
                    M22 = result.Data.M22,
                    M23 = result.Data.M23,
                    M31 = result.Data.M31,
                    M32 = result.Data.M32,
                    M33 = result.Data.M33
                };
            }
            // The read's Id, State and Retries are kept, and the object from whichever branch ran
            // is attached.
            return new SelbeVio.Events.AcknowledgeEvent<object>(
                result.Id, result.State, result.Retries, transform);
        }

        /// <summary>
        /// The argument checks of the async setter run inside an async method, so they surface
        /// through its Task. SetSynchronousValue receives that Task through the lambda.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState SetTransform(object data)
        {
            return this.SetSynchronousValue(async () =>
            {
                return await this.SetTransformAsync(data);
            });
        }

        /// <summary>
        /// Forwards to the full overload with DefaultTimeout and no cancellation. The type checks
        /// happen there.
        /// </summary>
        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformAsync(object data)
        {
            return this.SetTransformAsync(data, this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformAsync(object data, System.Threading.CancellationToken token)
        {
            return this.SetTransformAsync(data, this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformAsync(object data, int milliSecondsTimeout)
        {
            return this.SetTransformAsync(data, milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Accepts only a Matrix3D or an AltTransform. The type chooses TransformMode, so writing a
        /// transform also switches the mode. The fields of the other form are left as read, so
        /// switching the mode back later exposes them again.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformAsync(object data, int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            // Checked before any device access, so a null argument never causes a read.
            if (null == data)
            {
                throw new System.ArgumentNullException("data");
            }
            // Any other type is rejected before the read. For example, a plain Matrix (the 2D
            // type) fails this test and raises ArgumentException.
            if (!(data is System.Windows.Media.Media3D.Matrix3D) &&
                !(data is SelbeVio.Models.AltTransform))
            {
                throw new System.ArgumentException("data");
            }
            // The read happens only after both argument checks pass.
            var result = await this.ReadTouchTransformDataAsync(milliSecondsTimeout, token);
            if (result.Failed)
            {
                return new SelbeVio.Events.AcknowledgeEvent(
                    result.Id, result.State, result.Retries);
            }
            // AltTransform is tested first. An object passing the earlier check and not an
            // AltTransform must be a Matrix3D, which makes the cast in the else branch valid.
            if (data is SelbeVio.Models.AltTransform)
            {
                // The cast follows the type test, so it cannot throw here.
                var altTransform = (SelbeVio.Models.AltTransform)data;
                // Setting the mode together with the values keeps GetTransformAsync returning the
                // same form that was written.
                result.Data.TransformMode = true;
                result.Data.TouchPositionGainX = altTransform.GainX;
                result.Data.TouchPositionGainY = altTransform.GainY;
                result.Data.TouchPositionOffsetX = altTransform.OffsetX;
                result.Data.TouchPositionOffsetY = altTransform.OffsetY;
            }
            else
            {
                // Matrix3D is a struct, so this cast unboxes a copy and reading it cannot alter
                // the caller's boxed value.
                var matrix = (System.Windows.Media.Media3D.Matrix3D)data;
                // False marks the matrix form. Only M11 to M33 go into the record, and any other
                // entries of the passed matrix are ignored.
                result.Data.TransformMode = false;
                result.Data.M11 = matrix.M11;
                result.Data.M12 = matrix.M12;
                result.Data.M13 = matrix.M13;
                result.Data.M21 = matrix.M21;
                result.Data.M22 = matrix.M22;
                result.Data.M23 = matrix.M23;
                result.Data.M31 = matrix.M31;
                result.Data.M32 = matrix.M32;
                result.Data.M33 = matrix.M33;
            }
            // One write carries both the mode switch and the new values. A mode change without the
            // matching values cannot happen through this method.
            var written = await this.WriteTouchTransformDataAsync(result.Data, milliSecondsTimeout, token);
            // Reports the write's acknowledgement and not the read's.
            return new SelbeVio.Events.AcknowledgeEvent(
                written.Id, written.State, written.Retries);
        }

        #endregion

        #region TransformMode

        /// <summary>
        /// Reads only the flag that decides whether GetTransform returns the gain/offset form
        /// (true) or the matrix form (false).
        /// </summary>
        public SelbeVio.Events.AcknowledgeState GetTransformMode(out bool data)
        {
            return this.GetSynchronousValue<bool>(async () =>
            {
                return await this.GetTransformModeAsync();
            }, out data);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetTransformModeAsync()
        {
            return this.GetTransformModeAsync(this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetTransformModeAsync(System.Threading.CancellationToken token)
        {
            return this.GetTransformModeAsync(this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetTransformModeAsync(int milliSecondsTimeout)
        {
            return this.GetTransformModeAsync(milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Reads the touch-transform record and returns its TransformMode flag on success, or an
        /// empty event on failure.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetTransformModeAsync(int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            var result = await this.ReadTouchTransformDataAsync(milliSecondsTimeout, token);
            if (result.Successful)
            {
                return new SelbeVio.Events.AcknowledgeEvent<bool>(
                    result.Id, result.State, result.Retries, result.Data.TransformMode);
            }
            return new SelbeVio.Events.AcknowledgeEvent<bool>(
                result.Id, result.State, result.Retries);
        }

        /// <summary>
        /// Synchronous form of SetTransformModeAsync, reduced to an AcknowledgeState.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState SetTransformMode(bool data)
        {
            return this.SetSynchronousValue(async () =>
            {
                return await this.SetTransformModeAsync(data);
            });
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformModeAsync(bool data)
        {
            return this.SetTransformModeAsync(data, this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformModeAsync(bool data, System.Threading.CancellationToken token)
        {
            return this.SetTransformModeAsync(data, this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformModeAsync(bool data, int milliSecondsTimeout)
        {
            return this.SetTransformModeAsync(data, milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Changes only the mode flag and keeps both sets of transform values. Switching the mode
        /// this way makes the device use whichever values that form already held, not a conversion
        /// of the current transform.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformModeAsync(bool data, int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            var result = await this.ReadTouchTransformDataAsync(milliSecondsTimeout, token);
            if (result.Failed)
            {
                return new SelbeVio.Events.AcknowledgeEvent(
                    result.Id, result.State, result.Retries);
            }
            // No conversion is done between the two forms. For example, flipping from false to
            // true leaves M11 to M33 as they were and exposes the stored gains and offsets.
            result.Data.TransformMode = data;
            var written = await this.WriteTouchTransformDataAsync(result.Data, milliSecondsTimeout, token);
            return new SelbeVio.Events.AcknowledgeEvent(
                written.Id, written.State, written.Retries);
        }

        #endregion

        #region WaterReportData

        /// <summary>
        /// Synchronous read of the whole water record through GetSynchronousValue. The out record
        /// is what the water getters below extract their single fields from.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState ReadWaterReportData(out SelbeVio.WaterReportData data)
        {
            return this.GetSynchronousValue<SelbeVio.WaterReportData>(async () =>
            {
                return await this.ReadWaterReportDataAsync();
            }, out data);
        }

        /// <summary>
        /// Forwards to the abstract full overload with DefaultTimeout and no cancellation.
        /// </summary>
        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterReportData>> ReadWaterReportDataAsync()
        {
            return this.ReadWaterReportDataAsync(this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterReportData>> ReadWaterReportDataAsync(System.Threading.CancellationToken token)
        {
            return this.ReadWaterReportDataAsync(this.DefaultTimeout, token);
        }

        /// <summary>
        /// The caller's timeout is used, with no cancellation.
        /// </summary>
        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterReportData>> ReadWaterReportDataAsync(int milliSecondsTimeout)
        {
            return this.ReadWaterReportDataAsync(milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Writes a whole caller-built record. Every water field is replaced by the values in data,
        /// with no read first, unlike the single-field water setters.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState WriteWaterReportData(SelbeVio.WaterReportData data)
        {
            return this.SetSynchronousValue(async () =>
            {
                return await this.WriteWaterReportDataAsync(data);
            });
        }

        /// <summary>
        /// Forwards to the abstract full overload with DefaultTimeout and no cancellation.
        /// </summary>
        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> WriteWaterReportDataAsync(SelbeVio.WaterReportData data)
        {
            return this.WriteWaterReportDataAsync(data, this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> WriteWaterReportDataAsync(SelbeVio.WaterReportData data, System.Threading.CancellationToken token)
        {
            return this.WriteWaterReportDataAsync(data, this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> WriteWaterReportDataAsync(SelbeVio.WaterReportData data, int milliSecondsTimeout)
        {
            return this.WriteWaterReportDataAsync(data, milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        #endregion

        #region WaterRejectAmount

        /// <summary>
        /// The out byte comes from the water record through the default-timeout async getter.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState GetWaterRejectAmount(out byte data)
        {
            return this.GetSynchronousValue<byte>(async () =>
            {
                return await this.GetWaterRejectAmountAsync();
            }, out data);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<byte>> GetWaterRejectAmountAsync()
        {
            return this.GetWaterRejectAmountAsync(this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<byte>> GetWaterRejectAmountAsync(System.Threading.CancellationToken token)
        {
            return this.GetWaterRejectAmountAsync(this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<byte>> GetWaterRejectAmountAsync(int milliSecondsTimeout)
        {
            return this.GetWaterRejectAmountAsync(milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Reads the whole water record through the abstract ReadWaterReportDataAsync and returns
        /// only WaterRejectAmount on success.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<byte>> GetWaterRejectAmountAsync(int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            // Goes through the abstract read, so a subclass's read, retries and failure states
            // decide this getter's result.
            var result = await this.ReadWaterReportDataAsync(milliSecondsTimeout, token);
            if (result.Successful)
            {
                return new SelbeVio.Events.AcknowledgeEvent<byte>(
                    result.Id, result.State, result.Retries, result.Data.WaterRejectAmount);
            }
            return new SelbeVio.Events.AcknowledgeEvent<byte>(
                result.Id, result.State, result.Retries);
        }

        /// <summary>
        /// Synchronous form of SetWaterRejectAmountAsync, returning only the AcknowledgeState.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState SetWaterRejectAmount(byte data)
        {
            return this.SetSynchronousValue(async () =>
            {
                return await this.SetWaterRejectAmountAsync(data);
            });
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectAmountAsync(byte data)
        {
            return this.SetWaterRejectAmountAsync(data, this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectAmountAsync(byte data, System.Threading.CancellationToken token)
        {
            return this.SetWaterRejectAmountAsync(data, this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectAmountAsync(byte data, int milliSecondsTimeout)
        {
            return this.SetWaterRejectAmountAsync(data, milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Same read-modify-write as the transform setters, applied to the water record. Any byte
        /// from 0 to 255 is stored without a range check here.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectAmountAsync(byte data, int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            var result = await this.ReadWaterReportDataAsync(milliSecondsTimeout, token);
            if (result.Failed)
            {
                return new SelbeVio.Events.AcknowledgeEvent(
                    result.Id, result.State, result.Retries);
            }
            // Changing the read record in place keeps the mode and shadow-area fields exactly as
            // the device returned them.
            result.Data.WaterRejectAmount = data;
            var written = await this.WriteWaterReportDataAsync(result.Data, milliSecondsTimeout, token);
            return new SelbeVio.Events.AcknowledgeEvent(
                written.Id, written.State, written.Retries);
        }

        #endregion

        #region WaterRejectMode

        /// <summary>
        /// Synchronous getter for WaterRejectMode through GetSynchronousValue with the default
        /// timeout.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState GetWaterRejectMode(out SelbeVio.WaterRejectMode data)
        {
            return this.GetSynchronousValue<SelbeVio.WaterRejectMode>(async () =>
            {
                return await this.GetWaterRejectModeAsync();
            }, out data);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterRejectMode>> GetWaterRejectModeAsync()
        {
            return this.GetWaterRejectModeAsync(this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterRejectMode>> GetWaterRejectModeAsync(System.Threading.CancellationToken token)
        {
            return this.GetWaterRejectModeAsync(this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterRejectMode>> GetWaterRejectModeAsync(int milliSecondsTimeout)
        {
            return this.GetWaterRejectModeAsync(milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Returns WaterRejectMode from a fresh water-record read, or an event without data if the
        /// read failed.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterRejectMode>> GetWaterRejectModeAsync(int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            var result = await this.ReadWaterReportDataAsync(milliSecondsTimeout, token);
            if (result.Successful)
            {
                return new SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterRejectMode>(
                    result.Id, result.State, result.Retries, result.Data.WaterRejectMode);
            }
            return new SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterRejectMode>(
                result.Id, result.State, result.Retries);
        }

        /// <summary>
        /// Synchronous form of SetWaterRejectModeAsync.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState SetWaterRejectMode(SelbeVio.WaterRejectMode data)
        {
            return this.SetSynchronousValue(async () =>
            {
                return await this.SetWaterRejectModeAsync(data);
            });
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectModeAsync(SelbeVio.WaterRejectMode data)
        {
            return this.SetWaterRejectModeAsync(data, this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectModeAsync(SelbeVio.WaterRejectMode data, System.Threading.CancellationToken token)
        {
            return this.SetWaterRejectModeAsync(data, this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectModeAsync(SelbeVio.WaterRejectMode data, int milliSecondsTimeout)
        {
            return this.SetWaterRejectModeAsync(data, milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Reads the water record, replaces WaterRejectMode, and writes the whole record. A failed
        /// read ends the call with the read's acknowledgement and no write.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectModeAsync(SelbeVio.WaterRejectMode data, int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            var result = await this.ReadWaterReportDataAsync(milliSecondsTimeout, token);
            if (result.Failed)
            {
                return new SelbeVio.Events.AcknowledgeEvent(
                    result.Id, result.State, result.Retries);
            }
            result.Data.WaterRejectMode = data;
            var written = await this.WriteWaterReportDataAsync(result.Data, milliSecondsTimeout, token);
            return new SelbeVio.Events.AcknowledgeEvent(
                written.Id, written.State, written.Retries);
        }

        #endregion

        #region WaterShadowMaximumArea

        /// <summary>
        /// Synchronous getter for WaterShadowMaximumArea, a ushort field of the water record.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState GetWaterShadowMaximumArea(out ushort data)
        {
            return this.GetSynchronousValue<ushort>(async () =>
            {
                return await this.GetWaterShadowMaximumAreaAsync();
            }, out data);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMaximumAreaAsync()
        {
            return this.GetWaterShadowMaximumAreaAsync(this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMaximumAreaAsync(System.Threading.CancellationToken token)
        {
            return this.GetWaterShadowMaximumAreaAsync(this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMaximumAreaAsync(int milliSecondsTimeout)
        {
            return this.GetWaterShadowMaximumAreaAsync(milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Returns WaterShadowMaximumArea from a fresh water-record read. On failure the event
        /// carries no value.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMaximumAreaAsync(int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            var result = await this.ReadWaterReportDataAsync(milliSecondsTimeout, token);
            if (result.Successful)
            {
                return new SelbeVio.Events.AcknowledgeEvent<ushort>(
                    result.Id, result.State, result.Retries, result.Data.WaterShadowMaximumArea);
            }
            return new SelbeVio.Events.AcknowledgeEvent<ushort>(
                result.Id, result.State, result.Retries);
        }

        /// <summary>
        /// Synchronous form of SetWaterShadowMaximumAreaAsync.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState SetWaterShadowMaximumArea(ushort data)
        {
            return this.SetSynchronousValue(async () =>
            {
                return await this.SetWaterShadowMaximumAreaAsync(data);
            });
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterShadowMaximumAreaAsync(ushort data)
        {
            return this.SetWaterShadowMaximumAreaAsync(data, this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterShadowMaximumAreaAsync(ushort data, System.Threading.CancellationToken token)
        {
            return this.SetWaterShadowMaximumAreaAsync(data, this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterShadowMaximumAreaAsync(ushort data, int milliSecondsTimeout)
        {
            return this.SetWaterShadowMaximumAreaAsync(data, milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Read-modify-write of the water record. No check against WaterShadowMinimumArea is made,
        /// so the stored maximum may end up below the stored minimum.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterShadowMaximumAreaAsync(ushort data, int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            var result = await this.ReadWaterReportDataAsync(milliSecondsTimeout, token);
            if (result.Failed)
            {
                return new SelbeVio.Events.AcknowledgeEvent(
                    result.Id, result.State, result.Retries);
            }
            // Any ushort from 0 to 65535 is accepted and stored as given.
            result.Data.WaterShadowMaximumArea = data;
            var written = await this.WriteWaterReportDataAsync(result.Data, milliSecondsTimeout, token);
            return new SelbeVio.Events.AcknowledgeEvent(
                written.Id, written.State, written.Retries);
        }

        #endregion

        #region WaterShadowMinimumArea

        /// <summary>
        /// Synchronous getter for WaterShadowMinimumArea, read through the water record with the
        /// default timeout.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState GetWaterShadowMinimumArea(out ushort data)
        {
            return this.GetSynchronousValue<ushort>(async () =>
            {
                return await this.GetWaterShadowMinimumAreaAsync();
            }, out data);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMinimumAreaAsync()
        {
            return this.GetWaterShadowMinimumAreaAsync(this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMinimumAreaAsync(System.Threading.CancellationToken token)
        {
            return this.GetWaterShadowMinimumAreaAsync(this.DefaultTimeout, token);
        }

        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMinimumAreaAsync(int milliSecondsTimeout)
        {
            return this.GetWaterShadowMinimumAreaAsync(milliSecondsTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Returns WaterShadowMinimumArea from a fresh water-record read, or an empty event on
        /// failure.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMinimumAreaAsync(int milliSecondsTimeout, System.Threading.CancellationToken token)
        {
            var result = await this.ReadWaterReportDataAsync(milliSecondsTimeout, token);
            if (result.Successful)
            {
                return new SelbeVio.Events.AcknowledgeEvent<ushort>(
                    result.Id, result.State, result.Retries, result.Data.WaterShadowMinimumArea);
            }
            return new SelbeVio.Events.AcknowledgeEvent<ushort>(
                result.Id, result.State, result.Retries);
        }

        /// <summary>
        /// Hands the default-timeout async setter to SetSynchronousValue and returns only the
        /// AcknowledgeState.
        /// </summary>
        public SelbeVio.Events.AcknowledgeState SetWaterShadowMinimumArea(ushort data)
        {
            return this.SetSynchronousValue(async () =>
            {
                return await this.SetWaterShadowMinimumAreaAsync(data);
            });
        }

        /// <summary>
        /// Forwards with DefaultTimeout and no cancellation to the full
        /// SetWaterShadowMinimumAreaAsync overload of this class.
        /// </summary>
        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterShadowMinimumAreaAsync(ushort data)
        {
            return this.SetWaterShadowMinimumAreaAsync(data, this.DefaultTimeout, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Uses DefaultTimeout for both the read and the write that the full overload performs, and
        /// passes the token through to both.
        /// </summary>
        public System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterShadowMinimumAreaAsync(ushort data, System.Threading.CancellationToken token)
        {
            return this.SetWaterShadowMinimumAreaAsync(data, this.DefaultTimeout, token);
        }

        #endregion

        #endregion
    }
}
