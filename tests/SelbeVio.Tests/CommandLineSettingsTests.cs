/*
 * Checks that command-line options become a CommandLineSettings, both through the Bootstrapper
 * with the array App passes and through ParseArguments called directly. In both, the first element
 * is skipped as the program path.
 */
using SelbeVio.Dashboard;
using SelbeVio.Dashboard.Resources.Services;
using Splat;
using Xunit;

namespace SelbeVio.Tests
{
  public class CommandLineSettingsTests
  {
    [Fact]
    public void Bootstrapper_ReadsCommandsAndTheirPaths_AsAppHandsThem()
    {
      // App hands over Environment.GetCommandLineArgs(): the program path, then the options.
      new Bootstrapper(new[] { "SelbeVio.Dashboard.exe", "-CL", "-applyConfig", "config.xml", "-updateFW", "fw.dfu", "-quiet" });
      // This only passes if building the Bootstrapper both parsed the arguments and registered the
      // result in Splat's static locator, because the test reads the settings back from there and
      // never from the Bootstrapper.
      var settings = Locator.Current.GetService<CommandLineSettings>();

      Assert.True(settings.CommandLineMode);
      Assert.True(settings.Quiet);
      Assert.False(settings.NoCommandGiven);
      Assert.True(settings.ApplyConfiguration);
      Assert.Equal("config.xml", settings.ConfigurationPath);
      Assert.True(settings.UpdateFirmware);
      Assert.Equal("fw.dfu", settings.FirmwarePath);
    }

    [Fact]
    public void ParseArguments_WithoutCommand_LeavesNoCommandGiven()
    {
      var settings = new CommandLineSettings();
      settings.ParseArguments(new[] { "-applyConfig", "-CL", "-verbose" });

      // The first element is the program and is never read as an option.
      Assert.True(settings.NoCommandGiven);
      // Here "-applyConfig" sits where the program path goes, so no apply command is set even
      // though the word is in the array.
      Assert.False(settings.ApplyConfiguration);
      Assert.True(settings.CommandLineMode);
      Assert.True(settings.Verbose);
    }
  }
}
