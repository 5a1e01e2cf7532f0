/*
 * Exposes the stylus and eraser settings of a device one field at a time, each as a synchronous
 * call, shorter async overloads and one full async overload that takes a timeout and a
 * cancellation token. Each field lives inside one of two whole records: the stylus data record or
 * the stylus shadows record. A getter reads the whole record and returns one field from it. A
 * setter reads the record, changes that one field and writes the whole record back, so the
 * record's other fields are sent back with the values just read. The synchronous forms run the
 * async call through GetSynchronousValue or SetSynchronousValue and return only the
 * AcknowledgeState.
 */
using System.IO;using System.Reflection;using System.Runtime.CompilerServices;using System.Threading;using System.Threading.Tasks;using SelbeVio.Events;namespace SelbeVio{
internal abstract partial class SelbeVioDeviceShell : ISelbeVioDevice,System.IDisposable{
/// <summary>
/// Derived classes supply the read of the shadows record. Every eraser-shadow, IR frequency and
/// palm rejection accessor in this class goes through this method, so it decides how those values
/// are fetched.
/// </summary>
public abstract Task<AcknowledgeEvent<StylusShadowsData>> ReadStylusShadowsDataAsync(int milliSecondsTimeout,CancellationToken token);
/// <summary>
/// Writes a whole shadows record. The shadow setters pass it the record they just read, with one
/// field changed, so this method receives a fully populated record and not a partial one.
/// </summary>
public abstract Task<AcknowledgeEvent> WriteStylusShadowsDataAsync(StylusShadowsData data,int milliSecondsTimeout,CancellationToken token);
/// <summary>
/// Read-modify-write of the stylus data record. If the read fails, the method returns the read's
/// Id, State and Retries and never attempts the write. The same timeout value and token go to both
/// the read and the write; they are not split between the two calls.
/// </summary>
public virtual async Task<AcknowledgeEvent> SetEraserMaximumAreaAsync(ushort data,int milliSecondsTimeout,CancellationToken token){var callResult=await ReadStylusDataAsync(milliSecondsTimeout,token);if(callResult.Failed){return new AcknowledgeEvent(callResult.Id,callResult.State,callResult.Retries);}
// The returned event describes the write alone. The read's retry count is dropped, so Retries
// counts only the write's retries.
callResult.Data.EraserMaximumArea=data;var writeResult=await WriteStylusDataAsync(callResult.Data,milliSecondsTimeout,token);return new AcknowledgeEvent(writeResult.Id,writeResult.State,writeResult.Retries);}
/// <summary>
/// Uses the default timeout and no cancellation. The method returns only the acknowledge state, and
/// the value comes back through data as GetSynchronousValue fills it. Check the state before
/// trusting data.
/// </summary>
public AcknowledgeState GetEraserMinimumArea(out ushort data){return GetSynchronousValue(async()=>await GetEraserMinimumAreaAsync(),out data);}
/// <summary>
/// The short overloads fill in DefaultTimeout and CancellationToken.None and end at the virtual
/// four-argument overload. Overriding that one method therefore changes every overload and the
/// synchronous wrapper.
/// </summary>
public Task<AcknowledgeEvent<ushort>> GetEraserMinimumAreaAsync(){return GetEraserMinimumAreaAsync(DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent<ushort>> GetEraserMinimumAreaAsync(CancellationToken token){return GetEraserMinimumAreaAsync(DefaultTimeout,token);}
public Task<AcknowledgeEvent<ushort>> GetEraserMinimumAreaAsync(int milliSecondsTimeout){return GetEraserMinimumAreaAsync(milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// Reads the whole stylus data record to get one field. On success the event carries
/// EraserMinimumArea. On failure the event has no value, only the read's Id, State and Retries.
/// </summary>
public virtual async Task<AcknowledgeEvent<ushort>> GetEraserMinimumAreaAsync(int milliSecondsTimeout,CancellationToken token){var callResult=await ReadStylusDataAsync(milliSecondsTimeout,token);if(callResult.Successful){return new AcknowledgeEvent<ushort>(callResult.Id,callResult.State,callResult.Retries,callResult.Data.EraserMinimumArea);}
return new AcknowledgeEvent<ushort>(callResult.Id,callResult.State,callResult.Retries);}
/// <summary>
/// Blocks through SetSynchronousValue on the async setter with the default timeout, and returns
/// only the resulting state.
/// </summary>
public AcknowledgeState SetEraserMinimumArea(ushort data){return SetSynchronousValue(async()=>await SetEraserMinimumAreaAsync(data));}
public Task<AcknowledgeEvent> SetEraserMinimumAreaAsync(ushort data){return SetEraserMinimumAreaAsync(data,DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent> SetEraserMinimumAreaAsync(ushort data,CancellationToken token){return SetEraserMinimumAreaAsync(data,DefaultTimeout,token);}
public Task<AcknowledgeEvent> SetEraserMinimumAreaAsync(ushort data,int milliSecondsTimeout){return SetEraserMinimumAreaAsync(data,milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// Same pattern as the maximum-area setter. Reading first means the write carries the device's
/// current values for every other field, and only EraserMinimumArea changes. A failed read leaves
/// the device untouched.
/// </summary>
public virtual async Task<AcknowledgeEvent> SetEraserMinimumAreaAsync(ushort data,int milliSecondsTimeout,CancellationToken token){var callResult=await ReadStylusDataAsync(milliSecondsTimeout,token);if(callResult.Failed){return new AcknowledgeEvent(callResult.Id,callResult.State,callResult.Retries);}
// The record object returned by the read is changed in place and passed straight to the write.
callResult.Data.EraserMinimumArea=data;var writeResult=await WriteStylusDataAsync(callResult.Data,milliSecondsTimeout,token);return new AcknowledgeEvent(writeResult.Id,writeResult.State,writeResult.Retries);}
/// <summary>
/// Synchronous access to the stylus enable flag. Only the state is returned, and data is filled
/// through GetSynchronousValue.
/// </summary>
public AcknowledgeState GetStylusEnable(out bool data){return GetSynchronousValue(async()=>await GetStylusEnableAsync(),out data);}
public Task<AcknowledgeEvent<bool>> GetStylusEnableAsync(){return GetStylusEnableAsync(DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent<bool>> GetStylusEnableAsync(CancellationToken token){return GetStylusEnableAsync(DefaultTimeout,token);}
public Task<AcknowledgeEvent<bool>> GetStylusEnableAsync(int milliSecondsTimeout){return GetStylusEnableAsync(milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// Gets the flag from the stylus data record. When the read is not successful, the event has no
/// value, so callers must check its state rather than read a default false as "disabled".
/// </summary>
public virtual async Task<AcknowledgeEvent<bool>> GetStylusEnableAsync(int milliSecondsTimeout,CancellationToken token){var callResult=await ReadStylusDataAsync(milliSecondsTimeout,token);if(callResult.Successful){return new AcknowledgeEvent<bool>(callResult.Id,callResult.State,callResult.Retries,callResult.Data.StylusEnable);}
return new AcknowledgeEvent<bool>(callResult.Id,callResult.State,callResult.Retries);}
/// <summary>
/// Sets the flag through the async read-modify-write path with the default timeout and no
/// cancellation.
/// </summary>
public AcknowledgeState SetStylusEnable(bool data){return SetSynchronousValue(async()=>await SetStylusEnableAsync(data));}
public Task<AcknowledgeEvent> SetStylusEnableAsync(bool data){return SetStylusEnableAsync(data,DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent> SetStylusEnableAsync(bool data,CancellationToken token){return SetStylusEnableAsync(data,DefaultTimeout,token);}
public Task<AcknowledgeEvent> SetStylusEnableAsync(bool data,int milliSecondsTimeout){return SetStylusEnableAsync(data,milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// Writing true when the device already reports true still performs the full read and write,
/// because no comparison is made before writing.
/// </summary>
public virtual async Task<AcknowledgeEvent> SetStylusEnableAsync(bool data,int milliSecondsTimeout,CancellationToken token){var callResult=await ReadStylusDataAsync(milliSecondsTimeout,token);if(callResult.Failed){return new AcknowledgeEvent(callResult.Id,callResult.State,callResult.Retries);}
callResult.Data.StylusEnable=data;var writeResult=await WriteStylusDataAsync(callResult.Data,milliSecondsTimeout,token);return new AcknowledgeEvent(writeResult.Id,writeResult.State,writeResult.Retries);}
/// <summary>
/// Returns the state of the read, and the value arrives through data.
/// </summary>
public AcknowledgeState GetStylusMaximumArea(out ushort data){return GetSynchronousValue(async()=>await GetStylusMaximumAreaAsync(),out data);}
public Task<AcknowledgeEvent<ushort>> GetStylusMaximumAreaAsync(){return GetStylusMaximumAreaAsync(DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent<ushort>> GetStylusMaximumAreaAsync(CancellationToken token){return GetStylusMaximumAreaAsync(DefaultTimeout,token);}
public Task<AcknowledgeEvent<ushort>> GetStylusMaximumAreaAsync(int milliSecondsTimeout){return GetStylusMaximumAreaAsync(milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// StylusMaximumArea comes from the same stylus data record as the eraser areas and the enable
/// flag. Each getter does its own read, so reading several fields takes one device read per field.
/// </summary>
public virtual async Task<AcknowledgeEvent<ushort>> GetStylusMaximumAreaAsync(int milliSecondsTimeout,CancellationToken token){var callResult=await ReadStylusDataAsync(milliSecondsTimeout,token);if(callResult.Successful){return new AcknowledgeEvent<ushort>(callResult.Id,callResult.State,callResult.Retries,callResult.Data.StylusMaximumArea);}
return new AcknowledgeEvent<ushort>(callResult.Id,callResult.State,callResult.Retries);}
/// <summary>
/// Synchronous setter that blocks on the async read-modify-write with the default timeout.
/// </summary>
public AcknowledgeState SetStylusMaximumArea(ushort data){return SetSynchronousValue(async()=>await SetStylusMaximumAreaAsync(data));}
public Task<AcknowledgeEvent> SetStylusMaximumAreaAsync(ushort data){return SetStylusMaximumAreaAsync(data,DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent> SetStylusMaximumAreaAsync(ushort data,CancellationToken token){return SetStylusMaximumAreaAsync(data,DefaultTimeout,token);}
public Task<AcknowledgeEvent> SetStylusMaximumAreaAsync(ushort data,int milliSecondsTimeout){return SetStylusMaximumAreaAsync(data,milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// No check ties this value to StylusMinimumArea. Whatever ushort is passed, from 0 to 65535, is
/// stored as given and written.
/// </summary>
public virtual async Task<AcknowledgeEvent> SetStylusMaximumAreaAsync(ushort data,int milliSecondsTimeout,CancellationToken token){var callResult=await ReadStylusDataAsync(milliSecondsTimeout,token);if(callResult.Failed){return new AcknowledgeEvent(callResult.Id,callResult.State,callResult.Retries);}
callResult.Data.StylusMaximumArea=data;var writeResult=await WriteStylusDataAsync(callResult.Data,milliSecondsTimeout,token);return new AcknowledgeEvent(writeResult.Id,writeResult.State,writeResult.Retries);}
/// <summary>
/// Synchronous getter for the stylus minimum area. It returns the read state, and data is filled
/// through GetSynchronousValue.
/// </summary>
public AcknowledgeState GetStylusMinimumArea(out ushort data){return GetSynchronousValue(async()=>await GetStylusMinimumAreaAsync(),out data);}
public Task<AcknowledgeEvent<ushort>> GetStylusMinimumAreaAsync(){return GetStylusMinimumAreaAsync(DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent<ushort>> GetStylusMinimumAreaAsync(CancellationToken token){return GetStylusMinimumAreaAsync(DefaultTimeout,token);}
public Task<AcknowledgeEvent<ushort>> GetStylusMinimumAreaAsync(int milliSecondsTimeout){return GetStylusMinimumAreaAsync(milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// Successful reads return StylusMinimumArea. Failed reads return an event without a value,
/// carrying the read's Id, State and Retries.
/// </summary>
public virtual async Task<AcknowledgeEvent<ushort>> GetStylusMinimumAreaAsync(int milliSecondsTimeout,CancellationToken token){var callResult=await ReadStylusDataAsync(milliSecondsTimeout,token);if(callResult.Successful){return new AcknowledgeEvent<ushort>(callResult.Id,callResult.State,callResult.Retries,callResult.Data.StylusMinimumArea);}
return new AcknowledgeEvent<ushort>(callResult.Id,callResult.State,callResult.Retries);}
public AcknowledgeState SetStylusMinimumArea(ushort data){return SetSynchronousValue(async()=>await SetStylusMinimumAreaAsync(data));}
public Task<AcknowledgeEvent> SetStylusMinimumAreaAsync(ushort data){return SetStylusMinimumAreaAsync(data,DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent> SetStylusMinimumAreaAsync(ushort data,CancellationToken token){return SetStylusMinimumAreaAsync(data,DefaultTimeout,token);}
public Task<AcknowledgeEvent> SetStylusMinimumAreaAsync(ushort data,int milliSecondsTimeout){return SetStylusMinimumAreaAsync(data,milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// Read-modify-write on the stylus data record. A failed read returns early with the read's
/// acknowledgement, and otherwise the write's Id, State and Retries are returned.
/// </summary>
public virtual async Task<AcknowledgeEvent> SetStylusMinimumAreaAsync(ushort data,int milliSecondsTimeout,CancellationToken token){var callResult=await ReadStylusDataAsync(milliSecondsTimeout,token);if(callResult.Failed){return new AcknowledgeEvent(callResult.Id,callResult.State,callResult.Retries);}
callResult.Data.StylusMinimumArea=data;var writeResult=await WriteStylusDataAsync(callResult.Data,milliSecondsTimeout,token);return new AcknowledgeEvent(writeResult.Id,writeResult.State,writeResult.Retries);}
/// <summary>
/// Synchronous read of the entire shadows record, returned through data, for callers that want
/// several shadow fields from a single device read.
/// </summary>
public AcknowledgeState ReadStylusShadowsData(out StylusShadowsData data){return GetSynchronousValue(async()=>await ReadStylusShadowsDataAsync(),out data);}
/// <summary>
/// Convenience overloads that fill in DefaultTimeout or CancellationToken.None before calling the
/// abstract four-argument read.
/// </summary>
public Task<AcknowledgeEvent<StylusShadowsData>> ReadStylusShadowsDataAsync(){return ReadStylusShadowsDataAsync(DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent<StylusShadowsData>> ReadStylusShadowsDataAsync(CancellationToken token){return ReadStylusShadowsDataAsync(DefaultTimeout,token);}
public Task<AcknowledgeEvent<StylusShadowsData>> ReadStylusShadowsDataAsync(int milliSecondsTimeout){return ReadStylusShadowsDataAsync(milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// Writes a complete shadows record synchronously. The caller supplies every field, unlike the
/// per-field setters, which first read the current record.
/// </summary>
public AcknowledgeState WriteStylusShadowsData(StylusShadowsData data){return SetSynchronousValue(async()=>await WriteStylusShadowsDataAsync(data));}
/// <summary>
/// Convenience overloads for the abstract write that supply the default timeout or no cancellation.
/// </summary>
public Task<AcknowledgeEvent> WriteStylusShadowsDataAsync(StylusShadowsData data){return WriteStylusShadowsDataAsync(data,DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent> WriteStylusShadowsDataAsync(StylusShadowsData data,CancellationToken token){return WriteStylusShadowsDataAsync(data,DefaultTimeout,token);}
public Task<AcknowledgeEvent> WriteStylusShadowsDataAsync(StylusShadowsData data,int milliSecondsTimeout){return WriteStylusShadowsDataAsync(data,milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// Synchronous getter for the eraser shadow maximum area, backed by the shadows record rather than
/// the stylus data record.
/// </summary>
public AcknowledgeState GetEraserShadowMaximumArea(out ushort data){return GetSynchronousValue(async()=>await GetEraserShadowMaximumAreaAsync(),out data);}
public Task<AcknowledgeEvent<ushort>> GetEraserShadowMaximumAreaAsync(){return GetEraserShadowMaximumAreaAsync(DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent<ushort>> GetEraserShadowMaximumAreaAsync(CancellationToken token){return GetEraserShadowMaximumAreaAsync(DefaultTimeout,token);}
public Task<AcknowledgeEvent<ushort>> GetEraserShadowMaximumAreaAsync(int milliSecondsTimeout){return GetEraserShadowMaximumAreaAsync(milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// Reads the shadows record and returns EraserShadowMaximumArea on success. Any other outcome
/// passes the read's Id, State and Retries back without a value.
/// </summary>
public virtual async Task<AcknowledgeEvent<ushort>> GetEraserShadowMaximumAreaAsync(int milliSecondsTimeout,CancellationToken token){var callResult=await ReadStylusShadowsDataAsync(milliSecondsTimeout,token);if(callResult.Successful){return new AcknowledgeEvent<ushort>(callResult.Id,callResult.State,callResult.Retries,callResult.Data.EraserShadowMaximumArea);}
return new AcknowledgeEvent<ushort>(callResult.Id,callResult.State,callResult.Retries);}
/// <summary>
/// Blocks on the async shadow setter with the default timeout and returns only the state.
/// </summary>
public AcknowledgeState SetEraserShadowMaximumArea(ushort data){return SetSynchronousValue(async()=>await SetEraserShadowMaximumAreaAsync(data));}
public Task<AcknowledgeEvent> SetEraserShadowMaximumAreaAsync(ushort data){return SetEraserShadowMaximumAreaAsync(data,DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent> SetEraserShadowMaximumAreaAsync(ushort data,CancellationToken token){return SetEraserShadowMaximumAreaAsync(data,DefaultTimeout,token);}
public Task<AcknowledgeEvent> SetEraserShadowMaximumAreaAsync(ushort data,int milliSecondsTimeout){return SetEraserShadowMaximumAreaAsync(data,milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// The same read-modify-write as the stylus setters, but it goes through ReadStylusShadowsDataAsync
/// and WriteStylusShadowsDataAsync. A failed read stops before any write.
/// </summary>
public virtual async Task<AcknowledgeEvent> SetEraserShadowMaximumAreaAsync(ushort data,int milliSecondsTimeout,CancellationToken token){var callResult=await ReadStylusShadowsDataAsync(milliSecondsTimeout,token);if(callResult.Failed){return new AcknowledgeEvent(callResult.Id,callResult.State,callResult.Retries);}
// Only EraserShadowMaximumArea changes. The rest of the record as read, including the IR frequency
// and the palm rejection radius, is written back unchanged.
callResult.Data.EraserShadowMaximumArea=data;var writeResult=await WriteStylusShadowsDataAsync(callResult.Data,milliSecondsTimeout,token);return new AcknowledgeEvent(writeResult.Id,writeResult.State,writeResult.Retries);}
/// <summary>
/// Synchronous getter for the eraser shadow minimum area. It returns the read state, and data is
/// filled through GetSynchronousValue.
/// </summary>
public AcknowledgeState GetEraserShadowMinimumArea(out ushort data){return GetSynchronousValue(async()=>await GetEraserShadowMinimumAreaAsync(),out data);}
public Task<AcknowledgeEvent<ushort>> GetEraserShadowMinimumAreaAsync(){return GetEraserShadowMinimumAreaAsync(DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent<ushort>> GetEraserShadowMinimumAreaAsync(CancellationToken token){return GetEraserShadowMinimumAreaAsync(DefaultTimeout,token);}
public Task<AcknowledgeEvent<ushort>> GetEraserShadowMinimumAreaAsync(int milliSecondsTimeout){return GetEraserShadowMinimumAreaAsync(milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// Getter on the shadows record. The value is included only when the read is successful.
/// </summary>
public virtual async Task<AcknowledgeEvent<ushort>> GetEraserShadowMinimumAreaAsync(int milliSecondsTimeout,CancellationToken token){var callResult=await ReadStylusShadowsDataAsync(milliSecondsTimeout,token);if(callResult.Successful){return new AcknowledgeEvent<ushort>(callResult.Id,callResult.State,callResult.Retries,callResult.Data.EraserShadowMinimumArea);}
return new AcknowledgeEvent<ushort>(callResult.Id,callResult.State,callResult.Retries);}
public AcknowledgeState SetEraserShadowMinimumArea(ushort data){return SetSynchronousValue(async()=>await SetEraserShadowMinimumAreaAsync(data));}
public Task<AcknowledgeEvent> SetEraserShadowMinimumAreaAsync(ushort data){return SetEraserShadowMinimumAreaAsync(data,DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent> SetEraserShadowMinimumAreaAsync(ushort data,CancellationToken token){return SetEraserShadowMinimumAreaAsync(data,DefaultTimeout,token);}
public Task<AcknowledgeEvent> SetEraserShadowMinimumAreaAsync(ushort data,int milliSecondsTimeout){return SetEraserShadowMinimumAreaAsync(data,milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// Read-modify-write of EraserShadowMinimumArea. Passing the token to both calls means cancellation
/// can stop the sequence before the read or before the write.
/// </summary>
public virtual async Task<AcknowledgeEvent> SetEraserShadowMinimumAreaAsync(ushort data,int milliSecondsTimeout,CancellationToken token){var callResult=await ReadStylusShadowsDataAsync(milliSecondsTimeout,token);if(callResult.Failed){return new AcknowledgeEvent(callResult.Id,callResult.State,callResult.Retries);}
callResult.Data.EraserShadowMinimumArea=data;var writeResult=await WriteStylusShadowsDataAsync(callResult.Data,milliSecondsTimeout,token);return new AcknowledgeEvent(writeResult.Id,writeResult.State,writeResult.Retries);}
/// <summary>
/// Synchronous IR frequency getter. When the feature is not supported, the state it returns is the
/// fixed OverrideMismatch from the async method.
/// </summary>
public AcknowledgeState GetIRFrequency(out byte data){return GetSynchronousValue(async()=>await GetIRFrequencyAsync(),out data);}
public Task<AcknowledgeEvent<byte>> GetIRFrequencyAsync(){return GetIRFrequencyAsync(DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent<byte>> GetIRFrequencyAsync(CancellationToken token){return GetIRFrequencyAsync(DefaultTimeout,token);}
public Task<AcknowledgeEvent<byte>> GetIRFrequencyAsync(int milliSecondsTimeout){return GetIRFrequencyAsync(milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// Checked before any device access. When Supports.IRFrequency is false, the method returns at once
/// with a fixed Id of 12, state OverrideMismatch, zero retries and no value, so no read is sent.
/// </summary>
public virtual async Task<AcknowledgeEvent<byte>> GetIRFrequencyAsync(int milliSecondsTimeout,CancellationToken token){if(!Supports.IRFrequency){return new AcknowledgeEvent<byte>(12,AcknowledgeState.OverrideMismatch,0);}
// Only reached when the feature is supported. It reads the shadows record and returns IRFrequency
// on success.
var callResult=await ReadStylusShadowsDataAsync(milliSecondsTimeout,token);if(callResult.Successful){return new AcknowledgeEvent<byte>(callResult.Id,callResult.State,callResult.Retries,callResult.Data.IRFrequency);}
return new AcknowledgeEvent<byte>(callResult.Id,callResult.State,callResult.Retries);}
/// <summary>
/// Synchronous IR frequency setter. It inherits the support check, so on unsupported devices it
/// returns OverrideMismatch without any device traffic.
/// </summary>
public AcknowledgeState SetIRFrequency(byte data){return SetSynchronousValue(async()=>await SetIRFrequencyAsync(data));}
public Task<AcknowledgeEvent> SetIRFrequencyAsync(byte data){return SetIRFrequencyAsync(data,DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent> SetIRFrequencyAsync(byte data,CancellationToken token){return SetIRFrequencyAsync(data,DefaultTimeout,token);}
public Task<AcknowledgeEvent> SetIRFrequencyAsync(byte data,int milliSecondsTimeout){return SetIRFrequencyAsync(data,milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// Same support gate as the getter, placed before the read. An unsupported device gets neither a
/// read nor a write.
/// </summary>
public virtual async Task<AcknowledgeEvent> SetIRFrequencyAsync(byte data,int milliSecondsTimeout,CancellationToken token){if(!Supports.IRFrequency){return new AcknowledgeEvent(12,AcknowledgeState.OverrideMismatch,0);}
var callResult=await ReadStylusShadowsDataAsync(milliSecondsTimeout,token);if(callResult.Failed){return new AcknowledgeEvent(callResult.Id,callResult.State,callResult.Retries);}
// Every byte value from 0 to 255 is stored as given. The rest of the shadows record is written
// back as read.
callResult.Data.IRFrequency=data;var writeResult=await WriteStylusShadowsDataAsync(callResult.Data,milliSecondsTimeout,token);return new AcknowledgeEvent(writeResult.Id,writeResult.State,writeResult.Retries);}
/// <summary>
/// Synchronous getter for the palm rejection radius, which is stored in the shadows record.
/// </summary>
public AcknowledgeState GetStylusPalmRejectionRadius(out ushort data){return GetSynchronousValue(async()=>await GetStylusPalmRejectionRadiusAsync(),out data);}
public Task<AcknowledgeEvent<ushort>> GetStylusPalmRejectionRadiusAsync(){return GetStylusPalmRejectionRadiusAsync(DefaultTimeout,CancellationToken.None);}
public Task<AcknowledgeEvent<ushort>> GetStylusPalmRejectionRadiusAsync(CancellationToken token){return GetStylusPalmRejectionRadiusAsync(DefaultTimeout,token);}
public Task<AcknowledgeEvent<ushort>> GetStylusPalmRejectionRadiusAsync(int milliSecondsTimeout){return GetStylusPalmRejectionRadiusAsync(milliSecondsTimeout,CancellationToken.None);}
/// <summary>
/// Reads the shadows record. On success it returns StylusPalmRejectionRadius, and otherwise it
/// returns an event with no value that carries the read's Id, State and Retries.
/// </summary>
public virtual async Task<AcknowledgeEvent<ushort>> GetStylusPalmRejectionRadiusAsync(int milliSecondsTimeout,CancellationToken token){var callResult=await ReadStylusShadowsDataAsync(milliSecondsTimeout,token);if(callResult.Successful){return new AcknowledgeEvent<ushort>(callResult.Id,callResult.State,callResult.Retries,callResult.Data.StylusPalmRejectionRadius);}
return new AcknowledgeEvent<ushort>(callResult.Id,callResult.State,callResult.Retries);}
/// <summary>
/// Synchronous setter. It blocks on SetStylusPalmRejectionRadiusAsync with the default timeout and
/// returns only the state.
/// </summary>
public AcknowledgeState SetStylusPalmRejectionRadius(ushort data){return SetSynchronousValue(async()=>await SetStylusPalmRejectionRadiusAsync(data));}
/// <summary>
/// Forwards with DefaultTimeout and CancellationToken.None to the three-argument overload of the
/// same name.
/// </summary>
public Task<AcknowledgeEvent> SetStylusPalmRejectionRadiusAsync(ushort data){return SetStylusPalmRejectionRadiusAsync(data,DefaultTimeout,CancellationToken.None);}}}
