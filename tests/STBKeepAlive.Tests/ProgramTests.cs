using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

namespace STBKeepAlive.Tests
{
  /// <summary>
  /// Both programs as processes, started from a folder that holds them both, as their users run them.
  /// </summary>
  public class ProgramTests
  {
    private static string output = AppDomain.CurrentDomain.BaseDirectory;

    private static (int ExitCode, string Out, string Error) Run(string folder, string program, string arguments)
    {
      ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(folder, program), arguments);
      psi.WorkingDirectory = folder;
      psi.UseShellExecute = false;
      psi.RedirectStandardInput = true;
      psi.RedirectStandardOutput = true;
      psi.RedirectStandardError = true;
      using (Process proc = Process.Start(psi))
      {
        // Stderr is read asynchronously while stdout is read to the end. If both pipes were read
        // one after the other, the child could block on a full stderr pipe while the test waits on
        // stdout.
        Task<string> error = proc.StandardError.ReadToEndAsync();
        string stdout = proc.StandardOutput.ReadToEnd();
        // The run fails if the process has not ended within 60 s.
        Assert.True(proc.WaitForExit(60000));
        return (proc.ExitCode, stdout, error.Result);
      }
    }

    [Fact]
    public void RunSendsEachCommandOfTheJobInOrderAndEnds()
    {
      // A fresh folder named by a Guid, so that the copied programs and the rewritten config do
      // not touch the build output.
      string folder = Path.Combine(Path.GetTempPath(), "STBKeepAlive.Tests." + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      try
      {
        foreach (string file in Directory.GetFiles(output))
        {
          if (file.EndsWith(".exe") || file.EndsWith(".dll")) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }
        // The shipped configuration, with a job of this test's own.
        XmlDocument config = new XmlDocument();
        config.Load(Path.Combine(output, "STBKeepAlive.exe.config"));
        // Only the Jobs element is replaced; the rest of the shipped configuration is kept.
        config.SelectSingleNode("/configuration/Jobs").InnerXml = "<Job Name='Wake'><Commands>" +
          "<Command Name='Power' IR='0000 0001' RepeatCount='3' /><Command Name='OK' IR='0000 0002' />" +
          "</Commands></Job>";
        config.Save(Path.Combine(folder, "STBKeepAlive.exe.config"));

        var run = Run(folder, "STBKeepAlive.exe", "run Wake");
        Assert.Equal(0, run.ExitCode);
        // Power's RepeatCount of 3 should appear as x3. OK gives no count and should appear as x1,
        // after Power.
        int power = run.Out.IndexOf("[USB-UIRT] x3 0000 0001");
        Assert.True(power >= 0 && run.Out.IndexOf("[USB-UIRT] x1 0000 0002") > power, run.Out);

        // No job named Sleep is configured, and that run is expected to exit with code 2.
        Assert.Equal(2, Run(folder, "STBKeepAlive.exe", "run Sleep").ExitCode);
      }
      finally
      {
        Directory.Delete(folder, true);
      }
    }

    [Fact]
    public void TransmitHandsTheCountAndCodeToTheTransmitter()
    {
      var run = Run(output, "STBKeepAlive.Transmit.exe", "3 \"0000 006D 0001 0002\"");
      Assert.Equal(0, run.ExitCode);
      Assert.Contains("[USB-UIRT] x3 0000 006D 0001 0002", run.Out);
    }

    [Fact]
    public void TransmitSendsOkWithoutArgumentsAndFailsOnARefusedCode()
    {
      // With no arguments, one default code is expected to be sent once.
      var ok = Run(output, "STBKeepAlive.Transmit.exe", "");
      Assert.Equal(0, ok.ExitCode);
      Assert.Contains("[USB-UIRT] x1 0000 0070 0000 0024 000F", ok.Out);

      var refused = Run(output, "STBKeepAlive.Transmit.exe", "1 \"not pronto\"");
      // -3, as Windows reports it; Unix keeps its low byte.
      Assert.Equal(unchecked((byte)-3), (byte)refused.ExitCode);
      Assert.Contains("TRANSMISSION TO USBUIRT FAILED", refused.Error);
      Assert.DoesNotContain("[USB-UIRT]", refused.Out);
    }
  }
}
