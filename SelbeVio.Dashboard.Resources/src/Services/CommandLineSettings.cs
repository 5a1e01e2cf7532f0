/*
 * Turns a command-line argument list into observable settings flags that UI bindings can react to.
 * ParseArguments walks the list once, sets mode flags and collects the path that follows each
 * command flag. Every setting is a ReactiveObject property, so each change raises a notification.
 * Disposal follows the standard dispose pattern around a CompositeDisposable.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using System.Collections.Generic;

namespace SelbeVio.Dashboard.Resources.Services
{
	public class CommandLineSettings : ReactiveObject, IDisposable
    {
        CompositeDisposable disposables = new CompositeDisposable();

        public CommandLineSettings()
        {
	        
        }
        
		public void ParseArguments(IList<string> args)
		{
			int length = args.Count;

			// Starts at index 1, so args[0] is never read. The index advances inside the body
			// because command flags consume an extra argument.
			for (int i = 1; i < length;)
			{
				string arg = args[i++];
				
				// Matching ignores case and unrecognised arguments are skipped silently. A
				// repeated flag just sets the same value again.
				if (string.Equals(arg, "-CL", StringComparison.OrdinalIgnoreCase))
				{
					CommandLineMode = true;
				}
				else if (string.Equals(arg, "-quiet", StringComparison.OrdinalIgnoreCase))
				{
					Quiet = true;
				}
				else if (string.Equals(arg, "-verbose", StringComparison.OrdinalIgnoreCase))
				{
					Verbose = true;
				}
				else if (string.Equals(arg, "-applyConfig", StringComparison.OrdinalIgnoreCase))
				{
					// Only the two path-taking commands clear this flag; -CL, -quiet and -verbose
					// leave it true.
					NoCommandGiven		= false;
					ApplyConfiguration	= true;
					// Example {"app", "-applyConfig", "c.json", "-quiet"}: i=1 reads the flag,
					// this reads "c.json" and moves i to 3, then "-quiet" is read. If the flag
					// comes last, the list indexer throws.
					ConfigurationPath	= args[i++];
				}
				else if (string.Equals(arg, "-updateFW", StringComparison.OrdinalIgnoreCase))
				{
					NoCommandGiven	= false;
					UpdateFirmware	= true;
					FirmwarePath	= args[i++];
                }
			}
        }

        public bool NoCommandGiven
        {
            get { return noCommandGiven; }
            // RaiseAndSetIfChanged notifies only when the new value differs from the stored one.
            set { this.RaiseAndSetIfChanged(ref noCommandGiven, value); }
        }
        /// <summary>
        /// Starts true so that parsing an empty list reports that no command was given.
        /// </summary>
        bool noCommandGiven = true;

        public bool CommandLineMode
        {
            get { return commandLineMode; }
            set { this.RaiseAndSetIfChanged(ref commandLineMode, value); }
        }
        bool commandLineMode;

        public bool Quiet
        {
            get { return quiet; }
            set { this.RaiseAndSetIfChanged(ref quiet, value); }
        }
        bool quiet;

        public bool Verbose
        {
            get { return verbose; }
            set { this.RaiseAndSetIfChanged(ref verbose, value); }
        }
        bool verbose;

        public bool ApplyConfiguration
        {
            get { return applyConfiguration; }
            set { this.RaiseAndSetIfChanged(ref applyConfiguration, value); }
        }
        bool applyConfiguration;

        public string ConfigurationPath
        {
            get { return configurationPath; }
            set { this.RaiseAndSetIfChanged(ref configurationPath, value); }
        }
        string configurationPath;

        public bool UpdateFirmware
        {
            get { return updateFirmware; }
            set { this.RaiseAndSetIfChanged(ref updateFirmware, value); }
        }
        bool updateFirmware;

        public string FirmwarePath
        {
            get { return firmwarePath; }
            set { this.RaiseAndSetIfChanged(ref firmwarePath, value); }
        }
        string firmwarePath;

        // Provide a protected dispose function.
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeat calls do nothing.
            if (!disposed)
            {
                // Managed subscriptions are released only on an explicit Dispose, not from the
                // finalizer.
                if (disposing)
                {
                    disposables.Dispose();
                }
                disposed = true;
            }
        }
        bool disposed;

        // Finalizer that calls Dispose.
        ~CommandLineSettings()
        {
            Dispose(false);
        }

        // Call when done.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
