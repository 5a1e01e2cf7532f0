namespace SelbeVio.Dashboard.Resources.Helpers
{
    using System;
    using System.Linq;
    using ReactiveUI;
    using Splat;

    public static class ViewModelHelper
    {
        /// <summary>
        /// True when a view implementing IViewFor for exactly this view model type exists, either
        /// registered in the locator or found by replacing "ViewModel" with "View" in the type
        /// name. Such a view model is shown through a ViewModelViewHost; any other is left to a
        /// data template.
        /// </summary>
        public static bool NeedsViewModelViewHost(object viewModel)
        {
            if (viewModel == null)
            {
                return false;
            }

            try
            {
                var viewModelType = viewModel.GetType();
                var viewForType = typeof(IViewFor<>).MakeGenericType(viewModelType);
                if (ImplementsIViewFor(Locator.Current.GetService(viewForType)?.GetType(), viewModelType))
                {
                    return true;
                }

                var viewType = Type.GetType(viewModelType.AssemblyQualifiedName.Replace("ViewModel", "View"));
                return ImplementsIViewFor(viewType, viewModelType);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool ImplementsIViewFor(Type viewType, Type viewModelType)
        {
            if (viewType == null)
            {
                return false;
            }

            var viewInterface = viewType.GetInterfaces()
                .FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IViewFor<>));

            return viewInterface != null && viewInterface.GenericTypeArguments[0] == viewModelType;
        }
    }
}
