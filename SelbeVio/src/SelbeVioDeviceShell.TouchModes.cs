/*
 * Exposes single touch and stylus settings as get and set calls by working on two whole settings
 * blocks: the stylus shadows block and the touch modes block. Each setting has a blocking call,
 * several async overloads that fill in DefaultTimeout and CancellationToken.None, and one virtual
 * async core that does the work. A getter core reads the whole block and copies one field into an
 * AcknowledgeEvent<T> when the read succeeded. A setter core reads the block, changes one field on
 * the returned data and writes the whole block back, so every other field goes out as it was just
 * read. Reading and writing the touch modes block are abstract and left to a derived device class,
 * and two settings are gated by Supports flags that answer NotSupported without any device
 * exchange.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelbeVio.Events;

namespace SelbeVio
{
    abstract partial class SelbeVioDeviceShell : ISelbeVioDevice, IDisposable
    {
        /// <summary>
        /// Uses DefaultTimeout with the caller's token and leaves the work to the three-argument
        /// core below.
        /// </summary>
        public Task<AcknowledgeEvent> SetStylusPalmRejectionRadiusAsync(ushort data, CancellationToken token)
        {
            return SetStylusPalmRejectionRadiusAsync(data, DefaultTimeout, token);
        }

        /// <summary>
        /// Takes an explicit timeout in milliseconds but allows no cancellation, passing
        /// CancellationToken.None to the core.
        /// </summary>
        public Task<AcknowledgeEvent> SetStylusPalmRejectionRadiusAsync(ushort data, int milliSecondsTimeout)
        {
            return SetStylusPalmRejectionRadiusAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Read-modify-write over the stylus shadows block: the radius is one field of that block,
        /// so the block is fetched, only this field is changed, and the whole block is written
        /// back. The read and the write each receive the same timeout and token, so each step gets
        /// the full timeout of its own.
        /// </summary>
        public virtual async Task<AcknowledgeEvent> SetStylusPalmRejectionRadiusAsync(ushort data, int milliSecondsTimeout, CancellationToken token)
        {
            // Fetching the current block first is what lets every other field be written back with
            // the value the device just reported rather than with a default.
            var readEvent = await ReadStylusShadowsDataAsync(milliSecondsTimeout, token);
            // On a failed read nothing is written; the caller gets the read's Id, State and
            // Retries, so the failure points at the read step.
            if (readEvent.Failed)
                return new AcknowledgeEvent(readEvent.Id, readEvent.State, readEvent.Retries);

            // Changes the field on the data object held by the read event; that same object is
            // what the write sends.
            readEvent.Data.StylusPalmRejectionRadius = data;

            // The returned event reflects only the write: its Id, State and Retries, with the
            // read's retries not added in.
            var writeEvent = await WriteStylusShadowsDataAsync(readEvent.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(writeEvent.Id, writeEvent.State, writeEvent.Retries);
        }

        /// <summary>
        /// Blocking form: GetSynchronousValue runs the parameterless async getter, so
        /// DefaultTimeout applies and nothing can cancel it; only the state is returned, and the
        /// value comes out through data.
        /// </summary>
        public AcknowledgeState GetStylusShadowMaximumArea(out ushort data)
        {
            return GetSynchronousValue(
                async () => { return await GetStylusShadowMaximumAreaAsync(); },
                out data);
        }

        /// <summary>
        /// Each overload fills in what it lacks and ends in the virtual core, so overriding that
        /// one core changes the behaviour of all of them.
        /// </summary>
        public Task<AcknowledgeEvent<ushort>> GetStylusShadowMaximumAreaAsync()
        {
            return GetStylusShadowMaximumAreaAsync(DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent<ushort>> GetStylusShadowMaximumAreaAsync(CancellationToken token)
        {
            return GetStylusShadowMaximumAreaAsync(DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent<ushort>> GetStylusShadowMaximumAreaAsync(int milliSecondsTimeout)
        {
            return GetStylusShadowMaximumAreaAsync(milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Reads the whole stylus shadows block just to pick out the maximum area field.
        /// </summary>
        public virtual async Task<AcknowledgeEvent<ushort>> GetStylusShadowMaximumAreaAsync(int milliSecondsTimeout, CancellationToken token)
        {
            var readEvent = await ReadStylusShadowsDataAsync(milliSecondsTimeout, token);
            // The value is attached only when the read is Successful; otherwise the event carries
            // the read's Id, State and Retries with no value, so the state has to be checked
            // before Data is used.
            if (readEvent.Successful)
                return new AcknowledgeEvent<ushort>(readEvent.Id, readEvent.State, readEvent.Retries, readEvent.Data.StylusShadowMaximumArea);
            else
                return new AcknowledgeEvent<ushort>(readEvent.Id, readEvent.State, readEvent.Retries);
        }

        /// <summary>
        /// Blocking setter: SetSynchronousValue runs the parameterless async setter with
        /// DefaultTimeout and no cancellation and hands back just the acknowledge state.
        /// </summary>
        public AcknowledgeState SetStylusShadowMaximumArea(ushort data)
        {
            return SetSynchronousValue(async () => { return await SetStylusShadowMaximumAreaAsync(data); });
        }

        public Task<AcknowledgeEvent> SetStylusShadowMaximumAreaAsync(ushort data)
        {
            return SetStylusShadowMaximumAreaAsync(data, DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent> SetStylusShadowMaximumAreaAsync(ushort data, CancellationToken token)
        {
            return SetStylusShadowMaximumAreaAsync(data, DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent> SetStylusShadowMaximumAreaAsync(ushort data, int milliSecondsTimeout)
        {
            return SetStylusShadowMaximumAreaAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Same read-modify-write as the palm rejection radius, on the maximum area field. Example:
        /// if the read returns minimum area 10 and maximum area 200, setting 300 writes back
        /// minimum 10 and maximum 300.
        /// </summary>
        public virtual async Task<AcknowledgeEvent> SetStylusShadowMaximumAreaAsync(ushort data, int milliSecondsTimeout, CancellationToken token)
        {
            var readEvent = await ReadStylusShadowsDataAsync(milliSecondsTimeout, token);
            // A failed read stops here, so the device never receives a partly known block.
            if (readEvent.Failed)
                return new AcknowledgeEvent(readEvent.Id, readEvent.State, readEvent.Retries);

            // Only this field differs from what was read; the write below sends the whole block.
            readEvent.Data.StylusShadowMaximumArea = data;

            var writeEvent = await WriteStylusShadowsDataAsync(readEvent.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(writeEvent.Id, writeEvent.State, writeEvent.Retries);
        }

        /// <summary>
        /// Blocking getter for the minimum area; the result is taken from the same stylus shadows
        /// read as the maximum area.
        /// </summary>
        public AcknowledgeState GetStylusShadowMinimumArea(out ushort data)
        {
            return GetSynchronousValue(
                async () => { return await GetStylusShadowMinimumAreaAsync(); },
                out data);
        }

        public Task<AcknowledgeEvent<ushort>> GetStylusShadowMinimumAreaAsync()
        {
            return GetStylusShadowMinimumAreaAsync(DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent<ushort>> GetStylusShadowMinimumAreaAsync(CancellationToken token)
        {
            return GetStylusShadowMinimumAreaAsync(DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent<ushort>> GetStylusShadowMinimumAreaAsync(int milliSecondsTimeout)
        {
            return GetStylusShadowMinimumAreaAsync(milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Same read as the maximum area getter, returning the minimum area field instead.
        /// </summary>
        public virtual async Task<AcknowledgeEvent<ushort>> GetStylusShadowMinimumAreaAsync(int milliSecondsTimeout, CancellationToken token)
        {
            var readEvent = await ReadStylusShadowsDataAsync(milliSecondsTimeout, token);
            // Without a Successful read the event holds no value, only the read's Id, State and
            // Retries.
            if (readEvent.Successful)
                return new AcknowledgeEvent<ushort>(readEvent.Id, readEvent.State, readEvent.Retries, readEvent.Data.StylusShadowMinimumArea);
            else
                return new AcknowledgeEvent<ushort>(readEvent.Id, readEvent.State, readEvent.Retries);
        }

        public AcknowledgeState SetStylusShadowMinimumArea(ushort data)
        {
            return SetSynchronousValue(async () => { return await SetStylusShadowMinimumAreaAsync(data); });
        }

        public Task<AcknowledgeEvent> SetStylusShadowMinimumAreaAsync(ushort data)
        {
            return SetStylusShadowMinimumAreaAsync(data, DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent> SetStylusShadowMinimumAreaAsync(ushort data, CancellationToken token)
        {
            return SetStylusShadowMinimumAreaAsync(data, DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent> SetStylusShadowMinimumAreaAsync(ushort data, int milliSecondsTimeout)
        {
            return SetStylusShadowMinimumAreaAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Read-modify-write of the minimum area. Since the two area fields share one block,
        /// setting the minimum keeps the maximum that was just read, and the reverse holds for the
        /// maximum setter.
        /// </summary>
        public virtual async Task<AcknowledgeEvent> SetStylusShadowMinimumAreaAsync(ushort data, int milliSecondsTimeout, CancellationToken token)
        {
            var readEvent = await ReadStylusShadowsDataAsync(milliSecondsTimeout, token);
            // Returns the read's acknowledge unchanged in Id, State and Retries when the block
            // could not be fetched.
            if (readEvent.Failed)
                return new AcknowledgeEvent(readEvent.Id, readEvent.State, readEvent.Retries);

            // Writes only the minimum area into the read data; the value is stored as given, with
            // no comparison against the maximum.
            readEvent.Data.StylusShadowMinimumArea = data;

            var writeEvent = await WriteStylusShadowsDataAsync(readEvent.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(writeEvent.Id, writeEvent.State, writeEvent.Retries);
        }

        public AcknowledgeState GetStylusUpThreshold(out byte data)
        {
            return GetSynchronousValue(
                async () => { return await GetStylusUpThresholdAsync(); },
                out data);
        }

        public Task<AcknowledgeEvent<byte>> GetStylusUpThresholdAsync()
        {
            return GetStylusUpThresholdAsync(DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent<byte>> GetStylusUpThresholdAsync(CancellationToken token)
        {
            return GetStylusUpThresholdAsync(DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent<byte>> GetStylusUpThresholdAsync(int milliSecondsTimeout)
        {
            return GetStylusUpThresholdAsync(milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Checks Supports.StylusUpThreshold before any device exchange; when it is false the call
        /// returns at once with Id 12, NotSupported and zero retries, and the timeout and token go
        /// unused.
        /// </summary>
        public virtual async Task<AcknowledgeEvent<byte>> GetStylusUpThresholdAsync(int milliSecondsTimeout, CancellationToken token)
        {
            if (!Supports.StylusUpThreshold)
                return new AcknowledgeEvent<byte>(12, AcknowledgeState.NotSupported, 0);

            // The up threshold lives in the same stylus shadows block as the area and radius
            // settings.
            var readEvent = await ReadStylusShadowsDataAsync(milliSecondsTimeout, token);
            // The byte is copied out only on a Successful read; any other outcome gives an event
            // without a value.
            if (readEvent.Successful)
                return new AcknowledgeEvent<byte>(readEvent.Id, readEvent.State, readEvent.Retries, readEvent.Data.StylusUpThreshold);
            else
                return new AcknowledgeEvent<byte>(readEvent.Id, readEvent.State, readEvent.Retries);
        }

        public AcknowledgeState SetStylusUpThreshold(byte data)
        {
            return SetSynchronousValue(async () => { return await SetStylusUpThresholdAsync(data); });
        }

        public Task<AcknowledgeEvent> SetStylusUpThresholdAsync(byte data)
        {
            return SetStylusUpThresholdAsync(data, DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent> SetStylusUpThresholdAsync(byte data, CancellationToken token)
        {
            return SetStylusUpThresholdAsync(data, DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent> SetStylusUpThresholdAsync(byte data, int milliSecondsTimeout)
        {
            return SetStylusUpThresholdAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Gated by the same Supports flag and the same fixed reply as the getter, so a device
        /// without the feature never receives a read or a write for it.
        /// </summary>
        public virtual async Task<AcknowledgeEvent> SetStylusUpThresholdAsync(byte data, int milliSecondsTimeout, CancellationToken token)
        {
            if (!Supports.StylusUpThreshold)
                return new AcknowledgeEvent(12, AcknowledgeState.NotSupported, 0);

            var readEvent = await ReadStylusShadowsDataAsync(milliSecondsTimeout, token);
            // A failed read ends the call before anything is written.
            if (readEvent.Failed)
                return new AcknowledgeEvent(readEvent.Id, readEvent.State, readEvent.Retries);

            // Only the threshold byte changes; the area and radius fields are written back as
            // read.
            readEvent.Data.StylusUpThreshold = data;

            var writeEvent = await WriteStylusShadowsDataAsync(readEvent.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(writeEvent.Id, writeEvent.State, writeEvent.Retries);
        }

        /// <summary>
        /// Blocking read of the full touch modes block; the whole structure comes out through data
        /// and the acknowledge state is returned.
        /// </summary>
        public AcknowledgeState ReadTouchModesData(out TouchModesData data)
        {
            return GetSynchronousValue(
                async () => { return await ReadTouchModesDataAsync(); },
                out data);
        }

        public Task<AcknowledgeEvent<TouchModesData>> ReadTouchModesDataAsync()
        {
            return ReadTouchModesDataAsync(DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent<TouchModesData>> ReadTouchModesDataAsync(CancellationToken token)
        {
            return ReadTouchModesDataAsync(DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent<TouchModesData>> ReadTouchModesDataAsync(int milliSecondsTimeout)
        {
            return ReadTouchModesDataAsync(milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Abstract core: a derived device class supplies how the touch modes block is read. Every
        /// touch mode getter and setter below routes through it, so its Id, State and Retries are
        /// what they pass on.
        /// </summary>
        public abstract Task<AcknowledgeEvent<TouchModesData>> ReadTouchModesDataAsync(int milliSecondsTimeout, CancellationToken token);

        /// <summary>
        /// Blocking write of a complete block with DefaultTimeout; nothing is read first here, so
        /// the caller must supply every field of data.
        /// </summary>
        public AcknowledgeState WriteTouchModesData(TouchModesData data)
        {
            return SetSynchronousValue(async () => { return await WriteTouchModesDataAsync(data); });
        }

        /// <summary>
        /// Overloads fill in DefaultTimeout or CancellationToken.None and end in the abstract core.
        /// </summary>
        public Task<AcknowledgeEvent> WriteTouchModesDataAsync(TouchModesData data)
        {
            return WriteTouchModesDataAsync(data, DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent> WriteTouchModesDataAsync(TouchModesData data, CancellationToken token)
        {
            return WriteTouchModesDataAsync(data, DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent> WriteTouchModesDataAsync(TouchModesData data, int milliSecondsTimeout)
        {
            return WriteTouchModesDataAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Abstract core for writing the whole block; the single-field setters call it only after a
        /// read, so fields they do not touch keep their read values.
        /// </summary>
        public abstract Task<AcknowledgeEvent> WriteTouchModesDataAsync(TouchModesData data, int milliSecondsTimeout, CancellationToken token);

        public AcknowledgeState GetHoverThreshold(out byte data)
        {
            return GetSynchronousValue(
                async () => { return await GetHoverThresholdAsync(); },
                out data);
        }

        public Task<AcknowledgeEvent<byte>> GetHoverThresholdAsync()
        {
            return GetHoverThresholdAsync(DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent<byte>> GetHoverThresholdAsync(CancellationToken token)
        {
            return GetHoverThresholdAsync(DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent<byte>> GetHoverThresholdAsync(int milliSecondsTimeout)
        {
            return GetHoverThresholdAsync(milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Gated by Supports.HoverThreshold: when unsupported the call returns Id 7 and
        /// NotSupported with zero retries without touching the device.
        /// </summary>
        public virtual async Task<AcknowledgeEvent<byte>> GetHoverThresholdAsync(int milliSecondsTimeout, CancellationToken token)
        {
            if (!Supports.HoverThreshold)
                return new AcknowledgeEvent<byte>(7, AcknowledgeState.NotSupported, 0);

            // Hover threshold comes from the touch modes block, not the stylus shadows block.
            var readEvent = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            if (readEvent.Successful)
                return new AcknowledgeEvent<byte>(readEvent.Id, readEvent.State, readEvent.Retries, readEvent.Data.HoverThreshold);
            else
                return new AcknowledgeEvent<byte>(readEvent.Id, readEvent.State, readEvent.Retries);
        }

        public AcknowledgeState SetHoverThreshold(byte data)
        {
            return SetSynchronousValue(async () => { return await SetHoverThresholdAsync(data); });
        }

        public Task<AcknowledgeEvent> SetHoverThresholdAsync(byte data)
        {
            return SetHoverThresholdAsync(data, DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent> SetHoverThresholdAsync(byte data, CancellationToken token)
        {
            return SetHoverThresholdAsync(data, DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent> SetHoverThresholdAsync(byte data, int milliSecondsTimeout)
        {
            return SetHoverThresholdAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Setter side of the hover gate; here the NotSupported reply is built with the
        /// two-argument constructor, with no retry count passed.
        /// </summary>
        public virtual async Task<AcknowledgeEvent> SetHoverThresholdAsync(byte data, int milliSecondsTimeout, CancellationToken token)
        {
            if (!Supports.HoverThreshold)
                return new AcknowledgeEvent(7, AcknowledgeState.NotSupported);

            var readEvent = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            // If the touch modes read fails, the read's acknowledge is returned and no write
            // happens.
            if (readEvent.Failed)
                return new AcknowledgeEvent(readEvent.Id, readEvent.State, readEvent.Retries);

            // Changes only the hover threshold; the mouse settings in the same block go back as
            // read.
            readEvent.Data.HoverThreshold = data;

            // The write's Id, State and Retries become the result of the whole call.
            var writeEvent = await WriteTouchModesDataAsync(readEvent.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(writeEvent.Id, writeEvent.State, writeEvent.Retries);
        }

        /// <summary>
        /// Blocking getter for the mouse data flag, which has no Supports check in this file, so
        /// the call reads the block every time.
        /// </summary>
        public AcknowledgeState GetMouseDataEnable(out bool data)
        {
            return GetSynchronousValue(
                async () => { return await GetMouseDataEnableAsync(); },
                out data);
        }

        public Task<AcknowledgeEvent<bool>> GetMouseDataEnableAsync()
        {
            return GetMouseDataEnableAsync(DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent<bool>> GetMouseDataEnableAsync(CancellationToken token)
        {
            return GetMouseDataEnableAsync(DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent<bool>> GetMouseDataEnableAsync(int milliSecondsTimeout)
        {
            return GetMouseDataEnableAsync(milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Reads the whole touch modes block and returns its MouseDataEnable field when the read is
        /// Successful.
        /// </summary>
        public virtual async Task<AcknowledgeEvent<bool>> GetMouseDataEnableAsync(int milliSecondsTimeout, CancellationToken token)
        {
            var readEvent = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            if (readEvent.Successful)
                return new AcknowledgeEvent<bool>(readEvent.Id, readEvent.State, readEvent.Retries, readEvent.Data.MouseDataEnable);
            else
                return new AcknowledgeEvent<bool>(readEvent.Id, readEvent.State, readEvent.Retries);
        }

        public AcknowledgeState SetMouseDataEnable(bool data)
        {
            return SetSynchronousValue(async () => { return await SetMouseDataEnableAsync(data); });
        }

        public Task<AcknowledgeEvent> SetMouseDataEnableAsync(bool data)
        {
            return SetMouseDataEnableAsync(data, DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent> SetMouseDataEnableAsync(bool data, CancellationToken token)
        {
            return SetMouseDataEnableAsync(data, DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent> SetMouseDataEnableAsync(bool data, int milliSecondsTimeout)
        {
            return SetMouseDataEnableAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Read-modify-write of the mouse data flag. Example: a block read with deadband 5 and the
        /// flag false, set to true, goes back with deadband 5 and the flag true.
        /// </summary>
        public virtual async Task<AcknowledgeEvent> SetMouseDataEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token)
        {
            var readEvent = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            // A failed read returns its own Id, State and Retries, and the flag is not written.
            if (readEvent.Failed)
                return new AcknowledgeEvent(readEvent.Id, readEvent.State, readEvent.Retries);

            // Sets the flag on the read data; hover, deadband and mode stay as read.
            readEvent.Data.MouseDataEnable = data;

            var writeEvent = await WriteTouchModesDataAsync(readEvent.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(writeEvent.Id, writeEvent.State, writeEvent.Retries);
        }

        /// <summary>
        /// Blocking getter for the mouse deadband byte through the parameterless async overload.
        /// </summary>
        public AcknowledgeState GetMouseDeadband(out byte data)
        {
            return GetSynchronousValue(
                async () => { return await GetMouseDeadbandAsync(); },
                out data);
        }

        public Task<AcknowledgeEvent<byte>> GetMouseDeadbandAsync()
        {
            return GetMouseDeadbandAsync(DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent<byte>> GetMouseDeadbandAsync(CancellationToken token)
        {
            return GetMouseDeadbandAsync(DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent<byte>> GetMouseDeadbandAsync(int milliSecondsTimeout)
        {
            return GetMouseDeadbandAsync(milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Returns the deadband field of a Successful touch modes read, or an event without a value
        /// otherwise.
        /// </summary>
        public virtual async Task<AcknowledgeEvent<byte>> GetMouseDeadbandAsync(int milliSecondsTimeout, CancellationToken token)
        {
            var readEvent = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            if (readEvent.Successful)
                return new AcknowledgeEvent<byte>(readEvent.Id, readEvent.State, readEvent.Retries, readEvent.Data.MouseDeadband);
            else
                return new AcknowledgeEvent<byte>(readEvent.Id, readEvent.State, readEvent.Retries);
        }

        public AcknowledgeState SetMouseDeadband(byte data)
        {
            return SetSynchronousValue(async () => { return await SetMouseDeadbandAsync(data); });
        }

        public Task<AcknowledgeEvent> SetMouseDeadbandAsync(byte data)
        {
            return SetMouseDeadbandAsync(data, DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent> SetMouseDeadbandAsync(byte data, CancellationToken token)
        {
            return SetMouseDeadbandAsync(data, DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent> SetMouseDeadbandAsync(byte data, int milliSecondsTimeout)
        {
            return SetMouseDeadbandAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Read-modify-write of the deadband; any byte from 0 to 255 is stored as given, with no
        /// range check here.
        /// </summary>
        public virtual async Task<AcknowledgeEvent> SetMouseDeadbandAsync(byte data, int milliSecondsTimeout, CancellationToken token)
        {
            var readEvent = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            // No write is attempted after a failed read.
            if (readEvent.Failed)
                return new AcknowledgeEvent(readEvent.Id, readEvent.State, readEvent.Retries);

            // Changes only the deadband field before the whole block is written back.
            readEvent.Data.MouseDeadband = data;

            var writeEvent = await WriteTouchModesDataAsync(readEvent.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(writeEvent.Id, writeEvent.State, writeEvent.Retries);
        }

        /// <summary>
        /// Blocking getter for the mouse mode, using DefaultTimeout and no cancellation.
        /// </summary>
        public AcknowledgeState GetMouseMode(out MouseMode data)
        {
            return GetSynchronousValue(
                async () => { return await GetMouseModeAsync(); },
                out data);
        }

        public Task<AcknowledgeEvent<MouseMode>> GetMouseModeAsync()
        {
            return GetMouseModeAsync(DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent<MouseMode>> GetMouseModeAsync(CancellationToken token)
        {
            return GetMouseModeAsync(DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent<MouseMode>> GetMouseModeAsync(int milliSecondsTimeout)
        {
            return GetMouseModeAsync(milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Returns the MouseMode field of a Successful touch modes read; other outcomes carry only
        /// Id, State and Retries.
        /// </summary>
        public virtual async Task<AcknowledgeEvent<MouseMode>> GetMouseModeAsync(int milliSecondsTimeout, CancellationToken token)
        {
            var readEvent = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            if (readEvent.Successful)
                return new AcknowledgeEvent<MouseMode>(readEvent.Id, readEvent.State, readEvent.Retries, readEvent.Data.MouseMode);
            else
                return new AcknowledgeEvent<MouseMode>(readEvent.Id, readEvent.State, readEvent.Retries);
        }

        public AcknowledgeState SetMouseMode(MouseMode data)
        {
            return SetSynchronousValue(async () => { return await SetMouseModeAsync(data); });
        }

        public Task<AcknowledgeEvent> SetMouseModeAsync(MouseMode data)
        {
            return SetMouseModeAsync(data, DefaultTimeout, CancellationToken.None);
        }

        public Task<AcknowledgeEvent> SetMouseModeAsync(MouseMode data, CancellationToken token)
        {
            return SetMouseModeAsync(data, DefaultTimeout, token);
        }

        public Task<AcknowledgeEvent> SetMouseModeAsync(MouseMode data, int milliSecondsTimeout)
        {
            return SetMouseModeAsync(data, milliSecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Read-modify-write of the mouse mode; the enum value is written as given, with no check
        /// here that it is defined.
        /// </summary>
        public virtual async Task<AcknowledgeEvent> SetMouseModeAsync(MouseMode data, int milliSecondsTimeout, CancellationToken token)
        {
            var readEvent = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            // Stops after a failed read, so the mode is never sent alongside unknown values for
            // the other fields.
            if (readEvent.Failed)
                return new AcknowledgeEvent(readEvent.Id, readEvent.State, readEvent.Retries);

            // Only the mode differs from the read block when it is written back.
            readEvent.Data.MouseMode = data;

            var writeEvent = await WriteTouchModesDataAsync(readEvent.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(writeEvent.Id, writeEvent.State, writeEvent.Retries);
        }

        /// <summary>
        /// Blocking getter for the move track mode flag through the parameterless async overload,
        /// so DefaultTimeout applies and nothing can cancel it.
        /// </summary>
        public AcknowledgeState GetMouseMoveTrackModeEnable(out bool data)
        {
            return GetSynchronousValue(
                async () => { return await GetMouseMoveTrackModeEnableAsync(); },
                out data);
        }

        /// <summary>
        /// Fills in DefaultTimeout and CancellationToken.None and passes on to the overload taking
        /// a timeout and a token.
        /// </summary>
        public Task<AcknowledgeEvent<bool>> GetMouseMoveTrackModeEnableAsync()
        {
            return GetMouseMoveTrackModeEnableAsync(DefaultTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Keeps the caller's token and uses DefaultTimeout.
        /// </summary>
        public Task<AcknowledgeEvent<bool>> GetMouseMoveTrackModeEnableAsync(CancellationToken token)
        {
            return GetMouseMoveTrackModeEnableAsync(DefaultTimeout, token);
        }

        /// <summary>
        /// Keeps the caller's timeout in milliseconds and passes CancellationToken.None, so the
        /// call can only end by completing or timing out.
        /// </summary>
        public Task<AcknowledgeEvent<bool>> GetMouseMoveTrackModeEnableAsync(int milliSecondsTimeout)
        {
            return GetMouseMoveTrackModeEnableAsync(milliSecondsTimeout, CancellationToken.None);
        }
    }
}
