/*
 * Exposes individual touch-mode settings and the touch transform block as get and set calls, each
 * in synchronous and asynchronous forms. Every touch-mode getter reads the whole touch modes block
 * through ReadTouchModesDataAsync and returns one field from it. Every touch-mode setter reads
 * that block, changes one field, and writes the whole block back through WriteTouchModesDataAsync,
 * so the other fields go back with the values just read. Overloads that lack a timeout or token
 * fill in DefaultTimeout and CancellationToken.None, then forward to the overload that takes both.
 * Synchronous forms hand a lambda to GetSynchronousValue or SetSynchronousValue and return an
 * AcknowledgeState.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelbeVio.Events;

namespace SelbeVio
{
    /// <summary>
    ///     SelbeVioDeviceShell.cs
    ///     This class is meant to provide a simple set of synchronous functions around some
    ///     ISelbeVioDevice asynchronous functions.
    /// </summary>
    abstract partial class SelbeVioDeviceShell : ISelbeVioDevice, IDisposable
    {
        #region TouchModesData 

        // You don't have to override these functions, but it's a good idea to do so for performance reasons
        public virtual async Task<AcknowledgeEvent<bool>> GetMouseMoveTrackModeEnableAsync(int milliSecondsTimeout, CancellationToken token)
        {
            // The whole touch modes block is fetched even though only MouseMoveTrackModeEnable is
            // returned. The caller's timeout and token go straight to that read.
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            // On success, the read's Id, State and Retries are copied along with the one field.
            // Otherwise only those three values are copied, and the block's Data is never read.
            return touchModes.Successful ?
                new AcknowledgeEvent<bool>(touchModes.Id, touchModes.State, touchModes.Retries, touchModes.Data.MouseMoveTrackModeEnable) :
                new AcknowledgeEvent<bool>(touchModes.Id, touchModes.State, touchModes.Retries);
        }

        /// <summary>
        /// The lambda awaits the parameterless overload, so a synchronous set always uses
        /// DefaultTimeout and CancellationToken.None. The AcknowledgeState that SetSynchronousValue
        /// produces is what this returns.
        /// </summary>
        public AcknowledgeState SetMouseMoveTrackModeEnable(bool data) => SetSynchronousValue(async () => await SetMouseMoveTrackModeEnableAsync(data));

        /// <summary>
        /// The short overloads differ only in what they default: DefaultTimeout for a missing
        /// timeout and CancellationToken.None for a missing token. All of them end at the
        /// four-argument overload, so overriding that one changes the behaviour of every form.
        /// </summary>
        public Task<AcknowledgeEvent> SetMouseMoveTrackModeEnableAsync(bool data) => SetMouseMoveTrackModeEnableAsync(data, DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent> SetMouseMoveTrackModeEnableAsync(bool data, CancellationToken token) => SetMouseMoveTrackModeEnableAsync(data, DefaultTimeout, token);

        public Task<AcknowledgeEvent> SetMouseMoveTrackModeEnableAsync(bool data, int milliSecondsTimeout) => SetMouseMoveTrackModeEnableAsync(data, milliSecondsTimeout, CancellationToken.None);

        public virtual async Task<AcknowledgeEvent> SetMouseMoveTrackModeEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token)
        {
            // This is a read-modify-write. The block is read first so that writing it back keeps
            // every other touch-mode setting at the value the device reported. For example, with
            // data true and a successful read, the same block is written with only
            // MouseMoveTrackModeEnable set to true.
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);

            // Returning here means the write is never started. The event carries the read's Id,
            // State and Retries unchanged.
            if (touchModes.Failed)
                return new AcknowledgeEvent(touchModes.Id, touchModes.State, touchModes.Retries);

            // Only the copy returned by the read is changed here. Nothing is sent until the write
            // below.
            touchModes.Data.MouseMoveTrackModeEnable = data;

            // The write gets the same timeout value and token as the read. Each of the two awaited
            // calls therefore receives the full timeout rather than a share of it.
            var result = await WriteTouchModesDataAsync(touchModes.Data, milliSecondsTimeout, token);
            // The returned event describes the write alone. The read's Retries are not added to
            // the write's.
            return new AcknowledgeEvent(result.Id, result.State, result.Retries);
        }

        /// <summary>
        /// The bool comes back through the out parameter of GetSynchronousValue. The lambda calls
        /// the parameterless overload, so DefaultTimeout applies and there is no cancellation.
        /// </summary>
        public AcknowledgeState GetMousePipeEnable(out bool data) => GetSynchronousValue(async () => await GetMousePipeEnableAsync(), out data);

        public Task<AcknowledgeEvent<bool>> GetMousePipeEnableAsync() => GetMousePipeEnableAsync(DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent<bool>> GetMousePipeEnableAsync(CancellationToken token) => GetMousePipeEnableAsync(DefaultTimeout, token);

        public Task<AcknowledgeEvent<bool>> GetMousePipeEnableAsync(int milliSecondsTimeout) => GetMousePipeEnableAsync(milliSecondsTimeout, CancellationToken.None);

        public virtual async Task<AcknowledgeEvent<bool>> GetMousePipeEnableAsync(int milliSecondsTimeout, CancellationToken token)
        {
            // This is the same single-field read as the other getters, here picking
            // MousePipeEnable out of the block.
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            // A failed read yields an AcknowledgeEvent<bool> built without a value argument.
            // Callers should check its state before using any data from it.
            return touchModes.Successful ?
                new AcknowledgeEvent<bool>(touchModes.Id, touchModes.State, touchModes.Retries, touchModes.Data.MousePipeEnable) :
                new AcknowledgeEvent<bool>(touchModes.Id, touchModes.State, touchModes.Retries);
        }

        /// <summary>
        /// Like every synchronous setter here, this cannot be given a timeout or token.
        /// </summary>
        public AcknowledgeState SetMousePipeEnable(bool data) => SetSynchronousValue(async () => await SetMousePipeEnableAsync(data));

        public Task<AcknowledgeEvent> SetMousePipeEnableAsync(bool data) => SetMousePipeEnableAsync(data, DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent> SetMousePipeEnableAsync(bool data, CancellationToken token) => SetMousePipeEnableAsync(data, DefaultTimeout, token);

        public Task<AcknowledgeEvent> SetMousePipeEnableAsync(bool data, int milliSecondsTimeout) => SetMousePipeEnableAsync(data, milliSecondsTimeout, CancellationToken.None);

        public virtual async Task<AcknowledgeEvent> SetMousePipeEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token)
        {
            // Worked case: for SetMousePipeEnableAsync(false, 500, token), the read and the write
            // each receive 500 and token. If the read reports Failed, its three values come back
            // and MousePipeEnable on the device keeps its old value.
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);

            if (touchModes.Failed)
                return new AcknowledgeEvent(touchModes.Id, touchModes.State, touchModes.Retries);

            // Only MousePipeEnable differs between the block as read and the block about to be
            // written.
            touchModes.Data.MousePipeEnable = data;

            var result = await WriteTouchModesDataAsync(touchModes.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(result.Id, result.State, result.Retries);
        }

        /// <summary>
        /// This follows the same synchronous getter shape as GetMousePipeEnable, with
        /// MouseRightClickEnable as the field behind it.
        /// </summary>
        public AcknowledgeState GetMouseRightClickEnable(out bool data) => GetSynchronousValue(async () => await GetMouseRightClickEnableAsync(), out data);

        public Task<AcknowledgeEvent<bool>> GetMouseRightClickEnableAsync() => GetMouseRightClickEnableAsync(DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent<bool>> GetMouseRightClickEnableAsync(CancellationToken token) => GetMouseRightClickEnableAsync(DefaultTimeout, token);

        public Task<AcknowledgeEvent<bool>> GetMouseRightClickEnableAsync(int milliSecondsTimeout) => GetMouseRightClickEnableAsync(milliSecondsTimeout, CancellationToken.None);

        public virtual async Task<AcknowledgeEvent<bool>> GetMouseRightClickEnableAsync(int milliSecondsTimeout, CancellationToken token)
        {
            // The read is repeated on every call; nothing is cached between getters. Two getters
            // called in a row cause two full block reads.
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            return touchModes.Successful ?
                new AcknowledgeEvent<bool>(touchModes.Id, touchModes.State, touchModes.Retries, touchModes.Data.MouseRightClickEnable) :
                new AcknowledgeEvent<bool>(touchModes.Id, touchModes.State, touchModes.Retries);
        }

        /// <summary>
        /// This forwards through the parameterless async overload, which supplies DefaultTimeout
        /// and CancellationToken.None.
        /// </summary>
        public AcknowledgeState SetMouseRightClickEnable(bool data) => SetSynchronousValue(async () => await SetMouseRightClickEnableAsync(data));

        public Task<AcknowledgeEvent> SetMouseRightClickEnableAsync(bool data) => SetMouseRightClickEnableAsync(data, DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent> SetMouseRightClickEnableAsync(bool data, CancellationToken token) => SetMouseRightClickEnableAsync(data, DefaultTimeout, token);

        public Task<AcknowledgeEvent> SetMouseRightClickEnableAsync(bool data, int milliSecondsTimeout) => SetMouseRightClickEnableAsync(data, milliSecondsTimeout, CancellationToken.None);

        public virtual async Task<AcknowledgeEvent> SetMouseRightClickEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token)
        {
            // The setter always starts with a fresh read rather than reusing an earlier one. The
            // written block therefore reflects the device state at this call.
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);

            if (touchModes.Failed)
                return new AcknowledgeEvent(touchModes.Id, touchModes.State, touchModes.Retries);

            // Only MouseRightClickEnable is set. MouseRightClickSensitivity and the other fields
            // keep the values from the read.
            touchModes.Data.MouseRightClickEnable = data;

            var result = await WriteTouchModesDataAsync(touchModes.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(result.Id, result.State, result.Retries);
        }
        /// <summary>
        /// The sensitivity getter and setter carry a byte instead of a bool, so the out parameter
        /// and event are typed byte. The read-then-pick flow is unchanged.
        /// </summary>
        public AcknowledgeState GetMouseRightClickSensitivity(out byte data) => GetSynchronousValue(async () => await GetMouseRightClickSensitivityAsync(), out data);

        public Task<AcknowledgeEvent<byte>> GetMouseRightClickSensitivityAsync() => GetMouseRightClickSensitivityAsync(DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent<byte>> GetMouseRightClickSensitivityAsync(CancellationToken token) => GetMouseRightClickSensitivityAsync(DefaultTimeout, token);

        public Task<AcknowledgeEvent<byte>> GetMouseRightClickSensitivityAsync(int milliSecondsTimeout) => GetMouseRightClickSensitivityAsync(milliSecondsTimeout, CancellationToken.None);

        public virtual async Task<AcknowledgeEvent<byte>> GetMouseRightClickSensitivityAsync(int milliSecondsTimeout, CancellationToken token)
        {
            // MouseRightClickSensitivity is taken from the block as a byte, with no conversion or
            // scaling in this code.
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            return touchModes.Successful ?
                new AcknowledgeEvent<byte>(touchModes.Id, touchModes.State, touchModes.Retries, touchModes.Data.MouseRightClickSensitivity) :
                new AcknowledgeEvent<byte>(touchModes.Id, touchModes.State, touchModes.Retries);
        }
        /// <summary>
        /// The byte is captured by the lambda and passed to the parameterless-timeout overload.
        /// </summary>
        public AcknowledgeState SetMouseRightClickSensitivity(byte data) => SetSynchronousValue(async () => await SetMouseRightClickSensitivityAsync(data));

        public Task<AcknowledgeEvent> SetMouseRightClickSensitivityAsync(byte data) => SetMouseRightClickSensitivityAsync(data, DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent> SetMouseRightClickSensitivityAsync(byte data, CancellationToken token) => SetMouseRightClickSensitivityAsync(data, DefaultTimeout, token);

        public Task<AcknowledgeEvent> SetMouseRightClickSensitivityAsync(byte data, int milliSecondsTimeout) => SetMouseRightClickSensitivityAsync(data, milliSecondsTimeout, CancellationToken.None);

        public virtual async Task<AcknowledgeEvent> SetMouseRightClickSensitivityAsync(byte data, int milliSecondsTimeout, CancellationToken token)
        {
            // Failure handling matches the other setters: a failed read ends the call before any
            // write.
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);

            if (touchModes.Failed)
                return new AcknowledgeEvent(touchModes.Id, touchModes.State, touchModes.Retries);

            // No range check is made here. Any byte from 0 to 255 is copied into the block as
            // given and sent by the write.
            touchModes.Data.MouseRightClickSensitivity = data;

            var result = await WriteTouchModesDataAsync(touchModes.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(result.Id, result.State, result.Retries);
        }

        /// <summary>
        /// This is the synchronous getter for SelbeVioTouchDataEnable, using the same
        /// GetSynchronousValue wrapper.
        /// </summary>
        public AcknowledgeState GetSelbeVioTouchDataEnable(out bool data) => GetSynchronousValue(async () => await GetSelbeVioTouchDataEnableAsync(), out data);

        public Task<AcknowledgeEvent<bool>> GetSelbeVioTouchDataEnableAsync() => GetSelbeVioTouchDataEnableAsync(DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent<bool>> GetSelbeVioTouchDataEnableAsync(CancellationToken token) => GetSelbeVioTouchDataEnableAsync(DefaultTimeout, token);

        public Task<AcknowledgeEvent<bool>> GetSelbeVioTouchDataEnableAsync(int milliSecondsTimeout) => GetSelbeVioTouchDataEnableAsync(milliSecondsTimeout, CancellationToken.None);

        public virtual async Task<AcknowledgeEvent<bool>> GetSelbeVioTouchDataEnableAsync(int milliSecondsTimeout, CancellationToken token)
        {
            // The block is read with the caller's timeout and token, and one bool field is
            // returned from it.
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            // The two constructor calls differ only in whether SelbeVioTouchDataEnable is passed
            // as the value.
            return touchModes.Successful ?
                new AcknowledgeEvent<bool>(touchModes.Id, touchModes.State, touchModes.Retries, touchModes.Data.SelbeVioTouchDataEnable) :
                new AcknowledgeEvent<bool>(touchModes.Id, touchModes.State, touchModes.Retries);
        }

        /// <summary>
        /// A synchronous setter with no timeout or token parameter.
        /// </summary>
        public AcknowledgeState SetSelbeVioTouchDataEnable(bool data) => SetSynchronousValue(async () => await SetSelbeVioTouchDataEnableAsync(data));

        public Task<AcknowledgeEvent> SetSelbeVioTouchDataEnableAsync(bool data) => SetSelbeVioTouchDataEnableAsync(data, DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent> SetSelbeVioTouchDataEnableAsync(bool data, CancellationToken token) => SetSelbeVioTouchDataEnableAsync(data, DefaultTimeout, token);

        public Task<AcknowledgeEvent> SetSelbeVioTouchDataEnableAsync(bool data, int milliSecondsTimeout) => SetSelbeVioTouchDataEnableAsync(data, milliSecondsTimeout, CancellationToken.None);

        /// <summary>
        /// This uses the same read-then-write pattern. Only SelbeVioTouchDataEnable is changed,
        /// and a failed read writes nothing.
        /// </summary>
        public virtual async Task<AcknowledgeEvent> SetSelbeVioTouchDataEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token)
        {
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);

            if (touchModes.Failed)
                return new AcknowledgeEvent(touchModes.Id, touchModes.State, touchModes.Retries);

            touchModes.Data.SelbeVioTouchDataEnable = data;

            // The write result replaces the read result entirely in what is returned.
            var result = await WriteTouchModesDataAsync(touchModes.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(result.Id, result.State, result.Retries);
        }

        /// <summary>
        /// This is the synchronous getter for SelbeVioTouchPipeEnable, with the same default
        /// timeout and no cancellation.
        /// </summary>
        public AcknowledgeState GetSelbeVioTouchPipeEnable(out bool data) => GetSynchronousValue(async () => await GetSelbeVioTouchPipeEnableAsync(), out data);

        public Task<AcknowledgeEvent<bool>> GetSelbeVioTouchPipeEnableAsync() => GetSelbeVioTouchPipeEnableAsync(DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent<bool>> GetSelbeVioTouchPipeEnableAsync(CancellationToken token) => GetSelbeVioTouchPipeEnableAsync(DefaultTimeout, token);

        public Task<AcknowledgeEvent<bool>> GetSelbeVioTouchPipeEnableAsync(int milliSecondsTimeout) => GetSelbeVioTouchPipeEnableAsync(milliSecondsTimeout, CancellationToken.None);

        public virtual async Task<AcknowledgeEvent<bool>> GetSelbeVioTouchPipeEnableAsync(int milliSecondsTimeout, CancellationToken token)
        {
            // Each getter call performs its own block read, even when several fields are wanted
            // together.
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            return touchModes.Successful ?
                new AcknowledgeEvent<bool>(touchModes.Id, touchModes.State, touchModes.Retries, touchModes.Data.SelbeVioTouchPipeEnable) :
                new AcknowledgeEvent<bool>(touchModes.Id, touchModes.State, touchModes.Retries);
        }

        /// <summary>
        /// This routes through the parameterless async overload like the other synchronous setters.
        /// </summary>
        public AcknowledgeState SetSelbeVioTouchPipeEnable(bool data) => SetSynchronousValue(async () => await SetSelbeVioTouchPipeEnableAsync(data));

        public Task<AcknowledgeEvent> SetSelbeVioTouchPipeEnableAsync(bool data) => SetSelbeVioTouchPipeEnableAsync(data, DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent> SetSelbeVioTouchPipeEnableAsync(bool data, CancellationToken token) => SetSelbeVioTouchPipeEnableAsync(data, DefaultTimeout, token);

        public Task<AcknowledgeEvent> SetSelbeVioTouchPipeEnableAsync(bool data, int milliSecondsTimeout) => SetSelbeVioTouchPipeEnableAsync(data, milliSecondsTimeout, CancellationToken.None);

        /// <summary>
        /// This uses the same read-then-write pattern. Only SelbeVioTouchPipeEnable is changed
        /// in the written block.
        /// </summary>
        public virtual async Task<AcknowledgeEvent> SetSelbeVioTouchPipeEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token)
        {
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);

            if (touchModes.Failed)
                return new AcknowledgeEvent(touchModes.Id, touchModes.State, touchModes.Retries);

            touchModes.Data.SelbeVioTouchPipeEnable = data;

            // The write is reached only after a read that was not Failed and after the one field
            // was changed.
            var result = await WriteTouchModesDataAsync(touchModes.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(result.Id, result.State, result.Retries);
        }

        /// <summary>
        /// This is the synchronous getter for WindowsTouchDataEnable.
        /// </summary>
        public AcknowledgeState GetWindowsTouchDataEnable(out bool data) => GetSynchronousValue(async () => await GetWindowsTouchDataEnableAsync(), out data);

        public Task<AcknowledgeEvent<bool>> GetWindowsTouchDataEnableAsync() => GetWindowsTouchDataEnableAsync(DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent<bool>> GetWindowsTouchDataEnableAsync(CancellationToken token) => GetWindowsTouchDataEnableAsync(DefaultTimeout, token);

        public Task<AcknowledgeEvent<bool>> GetWindowsTouchDataEnableAsync(int milliSecondsTimeout) => GetWindowsTouchDataEnableAsync(milliSecondsTimeout, CancellationToken.None);

        public virtual async Task<AcknowledgeEvent<bool>> GetWindowsTouchDataEnableAsync(int milliSecondsTimeout, CancellationToken token)
        {
            // WindowsTouchDataEnable is selected only when the read's Successful is true.
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            return touchModes.Successful ?
                new AcknowledgeEvent<bool>(touchModes.Id, touchModes.State, touchModes.Retries, touchModes.Data.WindowsTouchDataEnable) :
                new AcknowledgeEvent<bool>(touchModes.Id, touchModes.State, touchModes.Retries);
        }

        /// <summary>
        /// This is the synchronous setter for WindowsTouchDataEnable, with DefaultTimeout and
        /// CancellationToken.None.
        /// </summary>
        public AcknowledgeState SetWindowsTouchDataEnable(bool data) => SetSynchronousValue(async () => await SetWindowsTouchDataEnableAsync(data));

        public Task<AcknowledgeEvent> SetWindowsTouchDataEnableAsync(bool data) => SetWindowsTouchDataEnableAsync(data, DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent> SetWindowsTouchDataEnableAsync(bool data, CancellationToken token) => SetWindowsTouchDataEnableAsync(data, DefaultTimeout, token);

        public Task<AcknowledgeEvent> SetWindowsTouchDataEnableAsync(bool data, int milliSecondsTimeout) => SetWindowsTouchDataEnableAsync(data, milliSecondsTimeout, CancellationToken.None);

        public virtual async Task<AcknowledgeEvent> SetWindowsTouchDataEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token)
        {
            // The same read, check, change and write sequence as the other setters, applied to
            // WindowsTouchDataEnable.
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);

            if (touchModes.Failed)
                return new AcknowledgeEvent(touchModes.Id, touchModes.State, touchModes.Retries);

            touchModes.Data.WindowsTouchDataEnable = data;

            // The whole block goes to the write, not just the changed field.
            var result = await WriteTouchModesDataAsync(touchModes.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(result.Id, result.State, result.Retries);
        }

        /// <summary>
        /// This is the synchronous getter for WindowsTouchPipeEnable.
        /// </summary>
        public AcknowledgeState GetWindowsTouchPipeEnable(out bool data) => GetSynchronousValue(async () => await GetWindowsTouchPipeEnableAsync(), out data);

        public Task<AcknowledgeEvent<bool>> GetWindowsTouchPipeEnableAsync() => GetWindowsTouchPipeEnableAsync(DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent<bool>> GetWindowsTouchPipeEnableAsync(CancellationToken token) => GetWindowsTouchPipeEnableAsync(DefaultTimeout, token);

        public Task<AcknowledgeEvent<bool>> GetWindowsTouchPipeEnableAsync(int milliSecondsTimeout) => GetWindowsTouchPipeEnableAsync(milliSecondsTimeout, CancellationToken.None);

        public virtual async Task<AcknowledgeEvent<bool>> GetWindowsTouchPipeEnableAsync(int milliSecondsTimeout, CancellationToken token)
        {
            // The block read is awaited before the field is chosen, so no value is returned until
            // the read completes.
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);
            return touchModes.Successful ?
                new AcknowledgeEvent<bool>(touchModes.Id, touchModes.State, touchModes.Retries, touchModes.Data.WindowsTouchPipeEnable) :
                new AcknowledgeEvent<bool>(touchModes.Id, touchModes.State, touchModes.Retries);
        }

        /// <summary>
        /// This is the synchronous setter for WindowsTouchPipeEnable, without timeout or token
        /// control.
        /// </summary>
        public AcknowledgeState SetWindowsTouchPipeEnable(bool data) => SetSynchronousValue(async () => await SetWindowsTouchPipeEnableAsync(data));

        public Task<AcknowledgeEvent> SetWindowsTouchPipeEnableAsync(bool data) => SetWindowsTouchPipeEnableAsync(data, DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent> SetWindowsTouchPipeEnableAsync(bool data, CancellationToken token) => SetWindowsTouchPipeEnableAsync(data, DefaultTimeout, token);

        public Task<AcknowledgeEvent> SetWindowsTouchPipeEnableAsync(bool data, int milliSecondsTimeout) => SetWindowsTouchPipeEnableAsync(data, milliSecondsTimeout, CancellationToken.None);

        public virtual async Task<AcknowledgeEvent> SetWindowsTouchPipeEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token)
        {
            // WindowsTouchPipeEnable is the last field handled by this read-then-write pattern.
            // The call performs two device operations when the read succeeds, and one when it
            // fails.
            var touchModes = await ReadTouchModesDataAsync(milliSecondsTimeout, token);

            if (touchModes.Failed)
                return new AcknowledgeEvent(touchModes.Id, touchModes.State, touchModes.Retries);

            // Only this field changes before the block is written back.
            touchModes.Data.WindowsTouchPipeEnable = data;

            var result = await WriteTouchModesDataAsync(touchModes.Data, milliSecondsTimeout, token);
            return new AcknowledgeEvent(result.Id, result.State, result.Retries);
        }

        #endregion

        #region TouchTransformData
        /// <summary>
        /// Unlike the touch-mode getters, this returns the whole transform block through its out
        /// parameter rather than one field. It and the async overloads below it all forward to the
        /// abstract four-argument read.
        /// </summary>
        public AcknowledgeState ReadTouchTransformData(out TouchTransformData data) => GetSynchronousValue(async () => await ReadTouchTransformDataAsync(), out data);

        public Task<AcknowledgeEvent<TouchTransformData>> ReadTouchTransformDataAsync() => ReadTouchTransformDataAsync(DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent<TouchTransformData>> ReadTouchTransformDataAsync(CancellationToken token) => ReadTouchTransformDataAsync(DefaultTimeout, token);

        public Task<AcknowledgeEvent<TouchTransformData>> ReadTouchTransformDataAsync(int milliSecondsTimeout) => ReadTouchTransformDataAsync(milliSecondsTimeout, CancellationToken.None);

        /// <summary>
        /// The caller's whole block is written as given. This shell does no read before it, so
        /// every field of data is sent as supplied.
        /// </summary>
        public AcknowledgeState WriteTouchTransformData(TouchTransformData data) => SetSynchronousValue(async () => await WriteTouchTransformDataAsync(data));

        /// <summary>
        /// These overloads fill in DefaultTimeout and CancellationToken.None and end at the
        /// abstract four-argument write.
        /// </summary>
        public Task<AcknowledgeEvent> WriteTouchTransformDataAsync(TouchTransformData data) => WriteTouchTransformDataAsync(data, DefaultTimeout, CancellationToken.None);

        public Task<AcknowledgeEvent> WriteTouchTransformDataAsync(TouchTransformData data, CancellationToken token) => WriteTouchTransformDataAsync(data, DefaultTimeout, token);

        public Task<AcknowledgeEvent> WriteTouchTransformDataAsync(TouchTransformData data, int milliSecondsTimeout) => WriteTouchTransformDataAsync(data, milliSecondsTimeout, CancellationToken.None);

        /// <summary>
        /// This follows the synchronous getter pattern, awaiting the parameterless
        /// GetMacTransformEnableAsync inside GetSynchronousValue and returning the bool through
        /// data.
        /// </summary>
        public AcknowledgeState GetMacTransformEnable(out bool data) => GetSynchronousValue(async () => await GetMacTransformEnableAsync(), out data);

        #endregion

        // These functions must be overidden, and they should be as asynchronous as possible for performance reasons.
        #region TouchTransformData
        public abstract Task<AcknowledgeEvent<TouchTransformData>> ReadTouchTransformDataAsync(int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// Subclasses must supply both transform-block transfers. The read returns its block inside
        /// an AcknowledgeEvent&lt;TouchTransformData&gt;, while the write returns a plain
        /// AcknowledgeEvent with no data.
        /// </summary>
        public abstract Task<AcknowledgeEvent> WriteTouchTransformDataAsync(TouchTransformData data, int milliSecondsTimeout, CancellationToken token);

        #endregion
    }
}
