/*
 * Describes one named IR job, shaped for XmlSerializer as a Job element with a Name attribute, a
 * Commands list and a Triggers list. ScheduleJob turns it into one Quartz job in the "IRJobs"
 * group plus one Quartz trigger per enabled trigger entry. The job's name is what Service later
 * uses to find this job's commands when a trigger fires.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Quartz;
using Quartz.Impl;

namespace STBKeepAlive
{
  /// <summary>
  /// IRJob defines a set of IR Commands (Buttons that can be pressed) along with one or more Triggers.
  /// A Trigger defines when and how often an IRJob should be executed.
  /// </summary>
  [XmlRoot("Job")]
  public class IRJob
  {
    /// <summary>
    /// XmlSerializer needs this parameterless constructor; the fields start as an empty name and
    /// empty, non-null lists.
    /// </summary>
    public IRJob()
    {
    }

    private string name = string.Empty;

    [XmlAttribute(DataType = "string", AttributeName = "Name")]
    public string Name
    {
      get{ return name; }
      set{ name = value; }
    }  

    private List<IRCommand> commands = new List<IRCommand>();

    /// <summary>
    /// A List of IR Commands to be executed for this event.
    /// </summary>            
    [XmlArrayItem("Command")]
    [XmlArray("Commands")]
    public List<IRCommand> Commands
    {
      get { return commands; }
      set { commands = value; }
    }

    private List<IRTrigger> triggers = new List<IRTrigger>();

    /// <summary>
    /// A List of Triggers to execute the IRJob.
    /// </summary>      
    [XmlArrayItem("Trigger")]
    [XmlArray("Triggers")]
    public List<IRTrigger> Triggers
    {
      get { return triggers; }
      set { triggers = value; }
    }

    /// <summary>
    /// Programatically used by STBKeepAlive utility to create Quartz.NET job detail and triggers for this event.
    /// </summary>
    public void ScheduleJob(IScheduler scheduler)
    {
      try
      {
        Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(typeof(IRJob));

        // AddJob with replace=true overwrites a stored job of the same name and group. The job
        // must exist before triggers that reference it are scheduled, which is why it is added
        // before the loop.
        JobDetail job = new JobDetail(this.Name, "IRJobs", typeof(IREventJob));
        scheduler.AddJob(job, true);
        if (log != null) log.Info("(*) Added Quartz Job: " + job.Name);

        foreach (IRTrigger trigger in this.Triggers)
        {
          if (!trigger.Enabled)
          {
            if (log != null) log.Info(String.Format("(-) Trigger Disabled: [{0}]", trigger.Name));
            continue;
          }

          Quartz.Trigger t = null;

          switch (trigger.TriggerType)
          {
            // Interval triggers repeat without end (repeat count -1). Their start time is pushed
            // one interval ahead, so they do not fire at scheduling time. For example, Second = 30
            // scheduled at 12:00:00 UTC first fires at 12:00:30, then every 30 seconds.
            case EventTriggerType.Secondly:
              t = TriggerUtils.MakeSecondlyTrigger(this.Name + "-" + trigger.Name, trigger.Second, -1);
              t.StartTimeUtc = DateTime.UtcNow.AddSeconds(trigger.Second);    
              t.Description = String.Format("Every [{0}] seconds", trigger.Second);
              break;
            case EventTriggerType.Minutely:
              t = TriggerUtils.MakeMinutelyTrigger(this.Name + "-" + trigger.Name, trigger.Minute, -1);
              t.StartTimeUtc = DateTime.UtcNow.AddMinutes(trigger.Minute);
              t.Description = String.Format("Every [{0}] minutes", trigger.Minute);
              break;
            case EventTriggerType.Hourly:
              t = TriggerUtils.MakeHourlyTrigger(this.Name + "-" + trigger.Name, trigger.Hour, -1);
              t.StartTimeUtc = DateTime.UtcNow.AddHours(trigger.Hour);
              t.Description = String.Format("Every [{0}] hours", trigger.Hour);
              break;
            case EventTriggerType.Daily:
              // Only the hour and minute of the parsed Time are used, so "21:30" gives 21 and 30.
              // Parse follows the current culture, and a value it cannot read throws into the
              // outer catch, which ends scheduling of this job's remaining triggers.
              DateTime dailyDate = DateTime.Parse(trigger.Time);
              t = TriggerUtils.MakeDailyTrigger(this.Name + "-" + trigger.Name, dailyDate.Hour, dailyDate.Minute);
              t.Description = String.Format("Every day at [{0}]", dailyDate.ToShortTimeString());
              break;
            case EventTriggerType.Weekly:
              DateTime weekDate = DateTime.Parse(trigger.Time);
              // Day is cast straight to DayOfWeek, where 0 is Sunday and 6 is Saturday; for
              // Monthly the same field means the day of the month instead.
              DayOfWeek day = (DayOfWeek)trigger.Day;
              t = TriggerUtils.MakeWeeklyTrigger(this.Name + "-" + trigger.Name, day, weekDate.Hour, weekDate.Minute);
              t.Description = String.Format("Every week on [{0}] at [{1}]", day.ToString(), weekDate.ToShortTimeString());
              break;
            case EventTriggerType.Monthly:
              DateTime monthlyDate = DateTime.Parse(trigger.Time);
              t = TriggerUtils.MakeMonthlyTrigger(this.Name + "-" + trigger.Name, trigger.Day, monthlyDate.Hour, monthlyDate.Minute);
              t.Description = String.Format("Every month on day [{0}] at [{1}]", trigger.Day, monthlyDate.ToShortTimeString());
              break;
            case EventTriggerType.Cron:
              // An invalid expression is only logged, which leaves t null, so no trigger is added
              // for this entry.
              if (CronExpression.IsValidExpression(trigger.CronExpression))
              {
                t = new CronTrigger(this.Name + "-" + trigger.Name, "IRJobs", trigger.CronExpression);
                t.Description = trigger.CronExpression;
              }
              else
              {
                if (log != null) log.Warn(String.Format("(!) Invalid CRON EXPRESSION on trigger [{0}] = {1}", trigger.Name, trigger.CronExpression));
              }
              break;
            default:
              if (log != null) log.Warn("(!) Unknown trigger type?  This event is not scheduled.");
              break;
          }

          if (t != null)
          {
            // Binds the trigger to the job added above by name and group, so every trigger of this
            // IRJob fires the same Quartz job. Any failure here also ends the loop for this job's
            // later triggers.
            t.JobName = job.Name;
            t.JobGroup = job.Group;
            scheduler.ScheduleJob(t);
            if (log != null) log.Info(String.Format("(+) Added trigger: [{0}] {1}", trigger.Name, t.Description));
          }
        }
      }
      catch (Exception ex)
      {
        // The logger from the try block is out of scope here, so it is fetched again.
        Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(typeof(IRJob));
        log.Error(ex.ToString(), ex);
      }

    }
    
  }  
}
