/*
 * Hosts the keep-alive work, either under the service control manager or inside Application's
 * console and run modes. StartService builds a Quartz scheduler, registers a global listener,
 * loads each IR job into IRJobMap and schedules its triggers. When a job fires, the listener calls
 * ExecuteJob, which appends that job's commands to a queue. One timer drains the queue a command
 * at a time, waiting each command's Delay before launching the transmit program. The two
 * synchronized methods share the queue, the timer and LastExecutedJobName, and StopService ends
 * both timer and scheduler.
 */
using System;
using System.ComponentModel;
using System.Timers;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.ServiceProcess;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Quartz;
using Quartz.Impl;

namespace STBKeepAlive
{
  class Service : ServiceBase
  {
    private IContainer components;
    private IScheduler sched;
    /// <summary>
    /// Maps each job name to its IRJob; when names repeat, the first job loaded wins.
    /// </summary>
    private Hashtable IRJobMap = new Hashtable();
    private Queue IRPendingCommands = new Queue();
    private string LastExecutedJobName = "";
    private Common.Logging.ILog log;
    private IRJobGlobalJobListener globalJobListener;
    /// <summary>
    /// Set only through ExecuteJob(string, bool) and never cleared. Once true, every later emptied
    /// queue, unknown job or queuing error stops the service.
    /// </summary>
    private bool quitAfterJobExecute = false;
    private System.Timers.Timer timerProcess = new System.Timers.Timer();
    private bool isRunning;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.CanHandlePowerEvent = true;
      this.CanPauseAndContinue = true;
      this.CanShutdown = true;
      this.ServiceName = "Service";
    }

    public Service()
    {
      InitializeComponent();
      CanPauseAndContinue = true;
      CanShutdown = true;
      // InitializeComponent sets the name "Service". This line must follow it to replace the name
      // with "STBKeepAlive", which matches the installer's ServiceName.
      this.ServiceName = "STBKeepAlive";
    }

    // OVERRIDE

    protected override void OnStart(string[] args)
    {
      this.StartService();
    }

    protected override void OnStop()
    {
      this.StopService();
      base.OnStop();
    }

    protected override void OnShutdown()
    {
      this.StopService();
      if (log != null) log.Debug("SHUTDOWN SERVICE");
      base.OnShutdown();
    }

    protected override void OnPause()
    {
      this.PauseService();
      base.OnPause();
    }

    protected override void OnContinue()
    {
      this.ContinueService();
      base.OnContinue();
    }

    /// <summary>
    /// Each resume kind looks up an appSettings key of the same name and runs the job named there
    /// right away. For example, ResumeSuspend = "Wake" queues the commands of job Wake on wake-up.
    /// Missing or empty keys do nothing.
    /// </summary>
    protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
    {
      if (powerStatus == PowerBroadcastStatus.ResumeAutomatic)
      {
        string jobName = ConfigurationManager.AppSettings["ResumeAutomatic"];
        if (!String.IsNullOrEmpty(jobName))
        {
          if (log != null) log.Info(String.Format("SYSTEM POWER EVENT: '{0}'; EXECUTE JOB: {1}", "ResumeAutomatic", jobName));
          ExecuteJob(jobName);
        }
      }

      if (powerStatus == PowerBroadcastStatus.ResumeCritical)
      {
        string jobName = ConfigurationManager.AppSettings["ResumeCritical"];
        if (!String.IsNullOrEmpty(jobName))
        {
          if (log != null) log.Info(String.Format("SYSTEM POWER EVENT: '{0}'; EXECUTE JOB: {1}", "ResumeCritical", jobName));
          ExecuteJob(jobName);
        }
      }

      if (powerStatus == PowerBroadcastStatus.ResumeSuspend)
      {
        string jobName = ConfigurationManager.AppSettings["ResumeSuspend"];
        if (!String.IsNullOrEmpty(jobName))
        {
          if (log != null) log.Info(String.Format("SYSTEM POWER EVENT: '{0}'; EXECUTE JOB: {1}", "ResumeSuspend", jobName));
          ExecuteJob(jobName);
        }
      }

      return base.OnPowerEvent(powerStatus);
    }

    /// Service callable method to pause
    public void PauseService()
    {
      try
      {
        // PauseAll stops triggers from firing but leaves the command timer alone. Commands already
        // queued are still sent, and direct ExecuteJob calls such as F3 or power events still
        // queue new ones.
        sched.PauseAll();
        if (log != null) log.Debug("PAUSE SERVICE");
      }
      catch (Exception ex) { log.Error(ex.ToString(), ex); }
    }

    /// Service callable method to continue
    public void ContinueService()
    {
      try
      {
        sched.ResumeAll();
        if (log != null) log.Debug("RESUME SERVICE");
      }
      catch (Exception ex) { log.Error(ex.ToString(), ex); }
    }

    /// Main starting method, called by INTERACTIVE process
    public void StartService()
    {
      try
      {
        log = Common.Logging.LogManager.GetLogger(typeof(Service));
        // Subscribed on each call, so starting the same instance twice would run the handler twice
        // per tick.
        timerProcess.Elapsed += new System.Timers.ElapsedEventHandler(timerProcess_Elapsed);
        if (log != null) log.Debug("START SERVICE");

        // Set before anything that can fail, so the catch below can call StopService, which sets
        // it back to false and ends run mode's wait loop.
        isRunning = true;

        if (log != null) log.Info("STBKeepAlive version: " + CommonAssembly.Info.AssemblyVersion);

        ISchedulerFactory schedFactory = new StdSchedulerFactory();
        sched = schedFactory.GetScheduler();

        // Create a global job listener
        globalJobListener = new IRJobGlobalJobListener(this);
        sched.AddGlobalJobListener(globalJobListener);
        
        // Load up the schedule
        LoadSchedule();          

        // start the schedule
        sched.Start();                      
      }
      catch (Exception ex)
      {
        if (log != null) log.Fatal("STBKeepAlive encountered a fatal exception in 'STBKeepAlive::Program::Main()'", ex);
        StopService();
      }
    }

    public void StopService()
    {
      try
      {
        if (log != null) log.Debug("STOPPING SERVICE");
        // Stopping the timer first keeps further queued commands from being sent, though they stay
        // in IRPendingCommands. Jobs in "IRJobs" are then deleted, and Shutdown(false) returns
        // without waiting for running jobs.
        timerProcess.Stop();
        foreach (string jobName in sched.GetJobNames("IRJobs"))
        {          
          sched.DeleteJob(jobName, "IRJobs");          
        }
        sched.Shutdown(false);
        if (log != null) log.Debug("STOPPED SERVICE");
      }
      catch (Exception ex) { if (log != null) log.Error(ex.ToString(), ex); }
      isRunning = false;
    }

    private void LoadSchedule()
    {
      try
      {
        // One try wraps the whole loop, so an exception from GetEvents or a job ends loading of
        // all later jobs. ScheduleJob catches its own errors, so a bad trigger does not.
        IRJob[] events = IRJobFactory.GetEvents();
        foreach (IRJob e in events)
        {
          if (IRJobMap.ContainsKey(e.Name))
          {
            if (log != null) log.Warn("Ignore DUPLICATE JOB : " + e.Name);
            continue;
          }

          IRJobMap.Add(e.Name, e);
             
          // Gives F3 something to repeat before any job has run: the first job loaded.
          if (LastExecutedJobName == "") LastExecutedJobName = e.Name;
          if (log != null) log.Info(String.Format("LOADED JOB: {0}", e.Name));
          e.ScheduleJob(sched);
        }
      }
      catch (Exception ex) { if (log != null) log.Error(ex.ToString(), ex); }
    }

    public void ExecuteJob()
    {
      ExecuteJob(LastExecutedJobName);
    }

    public void ExecuteJob(JobExecutionContext context)
    {
      if (log != null) log.Info(String.Format("--TRIGGER (NAME)                   : [{0}] ", context.Trigger.Name));
      if (log != null) log.Info(String.Format("--TRIGGER (FIRE INSTANCE ID)       : [{0}] ", context.Trigger.FireInstanceId));
      if (log != null) log.Info(String.Format("--TRIGGER (RECOVERING)             : [{0}] ", context.Recovering));
      if (log != null) log.Info(String.Format("--TRIGGER (REFIRE COUNT)           : [{0}] ", context.RefireCount));
      if (log != null) log.Info(String.Format("--TRIGGER (SCHEDULE FIRE TIME UTC) : [{0}] ", context.ScheduledFireTimeUtc.ToString()));
      if (log != null) log.Info(String.Format("--TRIGGER (FIRE TIME UTC)          : [{0}] ", context.FireTimeUtc.ToString()));
      if (log != null) log.Info(String.Format("--TRIGGER (ACTUAL EXECUTE TIME UTC): [{0}] ", DateTime.UtcNow.ToString()));
      if (log != null) log.Info(String.Format("--TRIGGER (FULL JOB NAME)          : [{0}] ", context.Trigger.FullJobName));

      if (context.Recovering && log != null) log.Warn(String.Format("ATTENTION, TRIGGER [{0}] IS A RECOVERING EXECUTION!", context.Trigger.Name));

      // Late firings are dropped. One scheduled for 08:00:00 that reaches here at 08:01:30 is 90 s
      // late and sends nothing; one arriving at 08:00:45 goes ahead.
      if (context.ScheduledFireTimeUtc != null)
      {
        TimeSpan delta = DateTime.UtcNow.Subtract((DateTime)context.ScheduledFireTimeUtc);
        if (delta.TotalSeconds > 60)
        {
          if (log != null) log.Warn(String.Format("ATTENTION, TRIGGER [{0}] IS ATTEMPTING TO EXECUTE BEYOND 60 SECONDS OF SCHEDULED TIME, SKIPPING EXECUTION!", context.Trigger.Name));
          return;
        }
      }
                
      if (log != null) log.Info(String.Format("TRIGGER EXECUTE: [{0}] ", context.Trigger.Name));
      // JobDetail.Name is the IRJob name set in IRJob.ScheduleJob, which is also its key in
      // IRJobMap.
      ExecuteJob(context.JobDetail.Name);
    }

    public bool IsRunning()
    {
      return isRunning;
    }

    /// <summary>
    /// Sets the flag before calling ExecuteJob(string), because the flag decides what happens on
    /// an unknown job or when the queue empties.
    /// </summary>
    public void ExecuteJob(string jobName, bool quitAfter)
    {
      this.quitAfterJobExecute = quitAfter;
      ExecuteJob(jobName);
    }

    // Synchronized with timerProcess_Elapsed, so a job run while a command is being sent waits
    // for it, and the queue and timer are only touched by one thread at a time.
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void ExecuteJob(string jobName)
    {
      try
      {
        if (IRJobMap.ContainsKey(jobName))
        {
          LastExecutedJobName = jobName;
          IRJob IRJob = (IRJob)IRJobMap[jobName];
          foreach (IRCommand c in IRJob.Commands)
          {
            IRPendingCommands.Enqueue(c);
            // The timer is started only when idle; otherwise the new commands wait behind those
            // queued and the elapsed handler picks them up. The timer's interval is the Delay of
            // the queue head, so even the first command waits its own delay. For example, Delays
            // 500 and 2000 send the first after 0.5 s and the second 2 s after the first send
            // finishes. A job with no commands queues nothing and starts no timer.
            if (!timerProcess.Enabled)
            {
              IRCommand pending = (IRCommand)IRPendingCommands.Peek();
              this.timerProcess.Interval = pending.Delay;
              this.timerProcess.Start();
              if (log != null) log.Info("IR PROCESSING TIMER STARTED.");
            }
          }          
        }
        else
        {
          if (log != null) log.Warn("Unknown IR Job: " + jobName);
          if (this.quitAfterJobExecute)
          {
            StopService();
            System.Environment.ExitCode = 2;
          }
        }        
      }
      catch (Exception ex) 
      { 
        if (log != null) log.Error(ex.ToString(), ex); 
        if (this.quitAfterJobExecute)
        {
          StopService();
          System.Environment.ExitCode = 2;
        }
      }
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    private void timerProcess_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      // Stopped first because the timer repeats by default; it is restarted below only if more
      // commands wait, so one command is sent per firing.
      this.timerProcess.Stop();

      IRCommand c = (IRCommand)IRPendingCommands.Dequeue();
      if (log != null) log.Info(String.Format("EXECUTE CMD: Name=[{0}] Delay=[{1}] RepeatCount=[{2}]", c.Name, c.Delay, c.RepeatCount));

      try
      {
        // call STBKeepAlive.Transmit.exe
        string cmd = "STBKeepAlive.Transmit.exe";
        if (log != null) log.Info(String.Format("EXECUTE PROGRAM: [{0}]", cmd));
        ProcessStartInfo psi = new ProcessStartInfo(cmd);
        // Double quotes in the IR text are backslash-escaped and the whole text is quoted.
        // RepeatCount 3 with IR text a"b gives the arguments 3 "a\"b".
        string ir = String.Format("{0}", c.IR).Replace("\"", "\\\"");
        psi.Arguments = String.Format("{0} \"{1}\"", c.RepeatCount, ir);        
        psi.RedirectStandardOutput = true;
        psi.RedirectStandardError = true;
        psi.UseShellExecute = false;
        psi.CreateNoWindow = false;
        Process proc = new Process();
        proc.StartInfo = psi;
        proc.Start();
        // Waits up to 10 seconds for the transmitter and kills it if it is still running then. The
        // lock on this instance is held throughout, so ExecuteJob calls wait meanwhile.
        proc.WaitForExit(10000);
        if (!proc.HasExited)
        {
          proc.Kill();
        }
        if (log != null)
        {
          // Output is read and logged only when a logger exists. Standard output is logged as a
          // warning and standard error as an error, then exit code 0 is logged as success and
          // anything else as failure.
          string std_out = proc.StandardOutput.ReadToEnd();
          if (std_out.Length > 0)
            log.Warn(std_out);

          string error_out = proc.StandardError.ReadToEnd();
          if (error_out.Length > 0)
            log.Error(error_out);
          
          if (proc.ExitCode == 0)
            log.Info(String.Format("IR COMMAND TRANSMITTED SUCCESSFULLY @ {0}", proc.ExitTime.ToLongTimeString()));
          else
            log.Error(String.Format("IR COMMAND TRANSMISSION FAILED @ {0}", proc.ExitTime.ToLongTimeString()));
        }
        proc.Dispose();
      }
      catch (Exception ex)
      {
        log.Error("ERROR CALLING STBKeepAlive.Transmit.exe");
        log.Error(ex);
      }      

      // The next command's Delay becomes the wait before it is sent, counted from now, after this
      // command's transmitter has finished.
      if (this.IRPendingCommands.Count > 0)
      {
        IRCommand pending = (IRCommand)IRPendingCommands.Peek();
        this.timerProcess.Interval = pending.Delay;

        if (log != null) log.Info(String.Format("IR PROCESSING TIMER will process the next command in [{0}] ms.", this.timerProcess.Interval));
        this.timerProcess.Start();
      }
      else
      {        
        if (log != null) log.Info("IR PROCESSING TIMER STOPPED.");
        this.timerProcess.Stop();
        // In run mode an empty queue means the requested job is done; StopService makes IsRunning
        // false so Application's wait loop ends.
        if (this.quitAfterJobExecute)
        {
          // this is the last job, stop the service
          StopService();
        }
      }
    }
  }
}
