/*
 * Holds the splash screen's bindable text. The application name and a four-part version come from
 * the entry assembly, and a status message raises PropertyChanged each time it is set.
 */
using System.ComponentModel;
using System.Reflection;

namespace SelbeVio.Dashboard.ViewModels
{
    public class SplashViewModel : INotifyPropertyChanged
    {
        public string Message
        {
            get { return this.message; }
            set
            {
                this.message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public string AppName { get; set; }

        public string Version { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private string message = "";



        public SplashViewModel()
        {
            this.AppName = Assembly.GetEntryAssembly().GetName().Name;
            var version = Assembly.GetEntryAssembly().GetName().Version;

            this.Version = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
            this.Message = "Loading...";
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the handler to a local means a subscriber leaving between the null check and
            // the call cannot cause a null invocation.
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
