/*
 * An empty generic subclass of ReactiveUI's ReactiveObject that implements
 * IReactiveObject<TResult>.
 */
using ReactiveUI;
using Splat;

namespace SelbeVio.Dashboard.Resources.Services;

public class ReactiveObject<TResult> : ReactiveUI.ReactiveObject, IReactiveObject<TResult>
{
}
