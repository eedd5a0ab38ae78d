/*
 * Entry point that picks one of five modes from the first command-line argument by substring
 * match, tested in this order: console, run, start, stop, and otherwise running as a Windows
 * service. Console and run modes host a Service object inside this process. Both refuse to start
 * if another process named STBKeepAlive exists, then draw a banner and call StartService. Console
 * mode drives the Service from the keyboard. Run mode queues one named job and waits for the
 * Service to stop itself. Start and stop modes only send a request to the installed service
 * through ServiceController.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Diagnostics;
using System.Reflection;

namespace STBKeepAlive
{
  public class Application
  {
    static void Main(string[] args)
    {
      // IndexOf is a case-sensitive substring test, so an argument such as "-console" also
      // matches. This branch is tested first, so an argument containing both "console" and "run"
      // lands here.
      if (args.Length > 0 && args[0].IndexOf("console") >= 0)
      {
        bool quit = false;
        // The returned list includes this process itself, so a count above 1 means another copy,
        // such as the installed service, already runs under the same process name.
        Process[] processByName = System.Diagnostics.Process.GetProcessesByName("STBKeepAlive");
        if (processByName.Length > 1)
        {
          Console.WriteLine("-----------------------------------------------------");
          Console.WriteLine("Another instance of this service is already running. ");
          Console.WriteLine("-----------------------------------------------------");
          Console.WriteLine("");
          Console.WriteLine("Hit enter to terminate");
          Console.ReadLine();
          System.Environment.Exit(1);
          return;
        }

        Console.Clear();
        Console.SetWindowSize(80, 40);
        Console.WriteLine("   ╔════════════════════════════════════════════════╗");
        Console.WriteLine("   ║                                                ║");
        Console.WriteLine("   ║                 STB KEEP ALIVE                 ║");
        Console.WriteLine("   ║                                                ║");
        Console.WriteLine("   ╠════════════════════════════════════════════════╣");
        Console.WriteLine("   ║ This utility is used to send IR commands via a ║");
        Console.WriteLine("   ║ USB-UIRT Infrared Transmitter on a configured  ║");
        Console.WriteLine("   ║ time schedule.  This is used to ensure that a  ║");
        Console.WriteLine("   ║ device such as a set-top-box (STB) does not    ║");
        Console.WriteLine("   ║ time out due to inactivity and power down into ║");
        Console.WriteLine("   ║ standby mode.  This is needed when using a STB ║");
        Console.WriteLine("   ║ when an external PVR solution such as          ║");
        Console.WriteLine("   ║ Microsoft Windows Media Center, SageTV,        ║");
        Console.WriteLine("   ║ MythTV, BeyondTV, etc.                         ║");
        Console.WriteLine("   ╠════════════════════════════════════════════════╣");
        Console.WriteLine("   ║         Copyright 2008 veltaTec, LLC.         ║");
        Console.WriteLine("   ║            http://www.veltatec.com            ║");
        Console.WriteLine("   ╚════════════════════════════════════════════════╝");
        Console.WriteLine();
        Console.WriteLine("   Version : " + CommonAssembly.Info.AssemblyVersion.ToString(3));
        Console.WriteLine();
        Console.WriteLine("≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡");
        Console.WriteLine();
        PostMenu();

        // StartService loads the job schedule and starts the scheduler, so scheduled triggers fire
        // on their own while the key loop below waits.
        Service svc = new Service();
        svc.StartService();

        while (!quit)
        {
          // ReadKey(true) does not echo the key. F1 and F2 pause and resume scheduled triggers. F3
          // resends the last job run, or the first job loaded if none has run yet. Any other key
          // redraws the menu.
          ConsoleKeyInfo input = Console.ReadKey(true);
          switch (input.Key)
          {
            case ConsoleKey.Escape:
              quit = true;
              break;
            case ConsoleKey.F1:
              svc.PauseService();
              break;
            case ConsoleKey.F2:
              svc.ContinueService();
              break;
            case ConsoleKey.F3:
              svc.ExecuteJob();
              break;
            default:
              PostMenu();
              break;
          }
        }
        // Stops the command timer, deletes the scheduled jobs and shuts the scheduler down before
        // the final message.
        svc.StopService();
        Console.WriteLine();
        Console.WriteLine();
        Console.WriteLine();
        Console.WriteLine("≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡");
        Console.WriteLine("Program ended.");
      }
      else if (args.Length > 1 && args[0].IndexOf("run") >= 0)
      {
        // Run mode needs the job name as a second argument; "run" alone fails the length test and,
        // matching neither "start" nor "stop", falls through to ServiceBase.Run. Unlike console
        // mode, a duplicate instance exits with code 1 at once, without waiting for Enter.
        Process[] processByName = System.Diagnostics.Process.GetProcessesByName("STBKeepAlive");
        if (processByName.Length > 1)
        {
          Console.WriteLine("-----------------------------------------------------");
          Console.WriteLine("Another instance of this service is already running. ");
          Console.WriteLine("-----------------------------------------------------");
          Console.WriteLine("");
          System.Environment.Exit(1);
          return;
        }

        Console.Clear();
        Console.SetWindowSize(80, 40);
        Console.WriteLine("   ╔════════════════════════════════════════════════╗");
        Console.WriteLine("   ║                                                ║");
        Console.WriteLine("   ║                 STB KEEP ALIVE                 ║");
        Console.WriteLine("   ║                                                ║");
        Console.WriteLine("   ╠════════════════════════════════════════════════╣");
        Console.WriteLine("   ║         Copyright 2008 veltaTec, LLC.         ║");
        Console.WriteLine("   ║            http://www.veltatec.com            ║");
        Console.WriteLine("   ╚════════════════════════════════════════════════╝");
        Console.WriteLine();
        Console.WriteLine("   Version : " + CommonAssembly.Info.AssemblyVersion.ToString(3));
        Console.WriteLine();
        Console.WriteLine("≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡");
        Console.WriteLine();

        Service svc = new Service();
        svc.StartService();
        // With quitAfter set to true, the Service calls StopService once this job's commands have
        // all been sent. It also calls StopService, with exit code 2, if the name is unknown or
        // queuing throws. In each case IsRunning then turns false and the loop below ends.
        svc.ExecuteJob(args[1], true);
        // Polls every 500 ms; StopService sets isRunning to false even when a step of it fails.
        while (svc.IsRunning())
        {
          Thread.Sleep(500);
        }

        Console.WriteLine();
        Console.WriteLine("≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡≡");
        Console.WriteLine("Program ended.");
      }
      else if (args.Length > 0 && args[0].IndexOf("start") >= 0)
      {
        // Only talks to the service control manager; no Service object is created here. Start is
        // attempted for any status other than Running, so a pending state ends with the exception
        // text printed.
        ServiceController svcController = new ServiceController("STBKeepAlive");
        if (svcController.Status != ServiceControllerStatus.Running)
        {
          try
          {
            svcController.Start();
            Console.WriteLine("The 'STBKeepAlive' STARTED successfully.");
          }
          catch (Exception ex)
          {
            Console.WriteLine(ex.ToString());
          }
        }
        else
        {
          Console.WriteLine("The 'STBKeepAlive' is already running.");
        }
        Console.WriteLine();
        Console.WriteLine();
        Console.WriteLine("Press any key to continue.");
        Console.ReadKey();
      }
      else if (args.Length > 0 && args[0].IndexOf("stop") >= 0)
      {
        ServiceController svcController = new ServiceController("STBKeepAlive");
        // Stop is requested for any status other than Stopped, pending states included; failures
        // are printed rather than thrown.
        if (svcController.Status != ServiceControllerStatus.Stopped)
        {          
          try
          {
            svcController.Stop();
            Console.WriteLine("The 'STBKeepAlive' STOPPED successfully.");
          }
          catch (Exception ex)
          {
            Console.WriteLine(ex.ToString());
          }
        }
        else
        {
          Console.WriteLine("The 'STBKeepAlive' is not running.");
        }
        Console.WriteLine();
        Console.WriteLine();
        Console.WriteLine("Press any key to continue.");
        Console.ReadKey();
      }
      else
      {
        // Taken when no recognised argument is given, which is how the service control manager
        // launches the installed service; the overrides in Service then drive it.
        ServiceBase[] ServicesToRun;
        ServicesToRun = new ServiceBase[] { new Service() };
        ServiceBase.Run(ServicesToRun);
      }
    }

    /// <summary>
    /// Draws the key menu in yellow on dark blue, then resets to white on black so later log output
    /// keeps normal colours; console errors are printed instead of ending the key loop.
    /// </summary>
    static void PostMenu()
    {
      try
      {
        Console.ForegroundColor = ConsoleColor.Yellow;
        Console.BackgroundColor = ConsoleColor.DarkBlue;
        Console.WriteLine();
        Console.WriteLine("╔════════════════════════════════════════════╗");
        Console.WriteLine("║ Command Menu:                              ║");
        Console.WriteLine("║    {F1}   -   PAUSE SERVICE                ║");
        Console.WriteLine("║    {F2}   -   RESUME SERVICE               ║");
        Console.WriteLine("║    {F3}   -   REPEAT LAST IR COMMAND       ║");
        Console.WriteLine("║    {ESC}  -   QUIT                         ║");
        Console.WriteLine("╚════════════════════════════════════════════╝");
        Console.WriteLine();
        Console.ForegroundColor = ConsoleColor.White;
        Console.BackgroundColor = ConsoleColor.Black;
      }
      catch (Exception ex) { Console.WriteLine(ex.ToString()); }
    }

  }
}
