using System;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Quartz;
using Xunit;

namespace STBKeepAlive.Tests
{
  /// <summary>
  /// The Service as console and service modes run it, on the jobs of this project's App.config.
  /// </summary>
  public class ServiceTests
  {
    private LogCapture log = new LogCapture();

    [Fact]
    public void TriggerFiresSendTheJobUntilPausedAndAgainWhenContinued()
    {
      Service stopped = WhileRunning(svc =>
      {
        // The first send of the trigger's job shows that the trigger is firing.
        Assert.True(log.WaitFor("[USB-UIRT] x1 0000 0002"));

        svc.PauseService();
        // Waits so that a fire already under way can finish before the count is taken. After that,
        // three more seconds must pass with no new fire.
        Thread.Sleep(1500);
        int fires = log.Count("TRIGGER EXECUTE: [Tick-EverySecond]");
        Thread.Sleep(3000);
        Assert.Equal(fires, log.Count("TRIGGER EXECUTE: [Tick-EverySecond]"));

        svc.ContinueService();
        Assert.True(log.WaitFor("TRIGGER EXECUTE: [Tick-EverySecond]", fires + 1));
      });
      Assert.False(stopped.IsRunning());
    }

    [Fact]
    public void RepeatWithNothingRunYetSendsTheFirstLoadedJob()
    {
      WhileRunning(svc =>
      {
        svc.ExecuteJob();
        // ExecuteJob with no name, before any job has run, is expected to send Wake, the first job
        // loaded. The duplicate Wake's code, 0000 0004, must never be sent.
        Assert.True(log.WaitFor("[USB-UIRT] x2 0000 0001"));
        // The second job named "Wake" was ignored.
        Assert.Equal(1, log.Count("Ignore DUPLICATE JOB : Wake"));
        Assert.Equal(0, log.Count("0000 0004"));
      });
    }

    [Fact]
    public void AJobRunWhileACommandIsSentWaitsForIt()
    {
      WhileRunning(svc =>
      {
        svc.ExecuteJob("Wake");
        Assert.True(log.WaitFor("EXECUTE CMD: Name=[Power]"));
        svc.ExecuteJob("Resume");
        Assert.True(log.WaitFor("EXECUTE CMD: Name=[Guide]"));
        // When Resume's Guide command starts, Wake's code has been sent exactly once, so the
        // second run waited for the first one's command.
        Assert.Equal(1, log.Count("[USB-UIRT] x2 0000 0001"));
        Assert.True(log.WaitFor("[USB-UIRT] x1 0000 0003"));
      });
    }

    [Fact]
    public void ResumeFromSuspendSendsTheJobThatAppSettingsNames()
    {
      WhileRunning(svc =>
      {
        // What the Service Control Manager calls on a power event.
        typeof(Service).GetMethod("OnPowerEvent", BindingFlags.Instance | BindingFlags.NonPublic)
          .Invoke(svc, new object[] { PowerBroadcastStatus.ResumeSuspend });
        Assert.True(log.WaitFor("[USB-UIRT] x1 0000 0003"));
      });
    }

    [Fact]
    public void AFireMoreThanSixtySecondsLateIsSkipped()
    {
      WhileRunning(svc =>
      {
        svc.ExecuteJob(Fire(DateTime.UtcNow.AddSeconds(-90)));
        // Counted at once, not waited for: the skip is expected to be logged before ExecuteJob
        // returns. A fire 90 s late is beyond the 60 s limit, while one 30 s late still sends
        // Wake.
        Assert.Equal(1, log.Count("BEYOND 60 SECONDS"));
        Assert.Equal(0, log.Count("TRIGGER EXECUTE: [Wake-Late]"));

        svc.ExecuteJob(Fire(DateTime.UtcNow.AddSeconds(-30)));
        Assert.True(log.WaitFor("[USB-UIRT] x2 0000 0001"));
      });
    }

    /// <summary>
    /// Starts a Service, runs the test on it and stops it, as console mode does.
    /// </summary>
    private static Service WhileRunning(Action<Service> test)
    {
      Service svc = new Service();
      svc.StartService();
      try
      {
        test(svc);
      }
      finally
      {
        // Stopped even when the test fails. The instance is returned so that its state can be
        // checked after the stop.
        svc.StopService();
      }
      return svc;
    }

    private static JobExecutionContext Fire(DateTime scheduledFireTimeUtc)
    {
      // Builds the context that the scheduler would give IREventJob for Wake. Lateness is the gap
      // between ScheduledFireTimeUtc and FireTimeUtc, which is now.
      Trigger trigger = TriggerUtils.MakeSecondlyTrigger("Wake-Late", 1, -1);
      trigger.JobName = "Wake";
      trigger.JobGroup = "IRJobs";
      return new JobExecutionContext
      {
        Trigger = trigger,
        JobDetail = new JobDetail("Wake", "IRJobs", typeof(IREventJob)),
        ScheduledFireTimeUtc = scheduledFireTimeUtc,
        FireTimeUtc = DateTime.UtcNow
      };
    }
  }
}
