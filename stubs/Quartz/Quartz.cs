// Stand-in for the Quartz.NET 1.x scheduler API, which no registry serves, over the served Quartz
// 3.0.7: only the members that STBKeepAlive calls, each handing its work on to Quartz 3
// (Impl/StdSchedulerFactory.cs).
extern alias Q3;
using System;

namespace Quartz
{
  public interface IJob
  {
    void Execute(JobExecutionContext context);
  }

  public interface IJobListener
  {
    string Name { get; }

    void JobToBeExecuted(JobExecutionContext context);

    void JobExecutionVetoed(JobExecutionContext context);

    void JobWasExecuted(JobExecutionContext context, JobExecutionException jobException);
  }

  public class JobExecutionException : Exception
  {
    internal JobExecutionException(Exception cause)
      : base(cause.Message, cause)
    {
    }
  }

  public class JobDetail
  {
    public JobDetail(string name, string group, Type jobType)
    {
      Name = name;
      Group = group;
      JobType = jobType;
    }

    public string Name { get; private set; }

    public string Group { get; private set; }

    internal Type JobType { get; private set; }
  }

  /// <summary>
  /// What one fire of a trigger hands to its job and to the job listeners.
  /// </summary>
  public class JobExecutionContext
  {
    public Trigger Trigger { get; set; }

    public JobDetail JobDetail { get; set; }

    public bool Recovering { get; set; }

    public int RefireCount { get; set; }

    public DateTime? ScheduledFireTimeUtc { get; set; }

    public DateTime? FireTimeUtc { get; set; }
  }

  /// <summary>
  /// Holds a Quartz 3 schedule; the scheduler builds the Quartz 3 trigger from it when the trigger
  /// is scheduled.
  /// </summary>
  public class Trigger
  {
    internal Trigger(string name, string group, Q3::Quartz.IScheduleBuilder schedule)
    {
      Name = name;
      Group = group;
      Schedule = schedule;
      StartTimeUtc = DateTime.UtcNow;
    }

    public string Name { get; private set; }

    internal string Group { get; private set; }

    internal Q3::Quartz.IScheduleBuilder Schedule { get; private set; }

    public DateTime StartTimeUtc { get; set; }

    public string Description { get; set; }

    public string JobName { get; set; }

    public string JobGroup { get; set; }

    public string FireInstanceId { get; internal set; }

    public string FullJobName
    {
      get { return JobGroup + "." + JobName; }
    }
  }

  public class CronTrigger : Trigger
  {
    public CronTrigger(string name, string group, string cronExpression)
      : base(name, group, Q3::Quartz.CronScheduleBuilder.CronSchedule(cronExpression))
    {
    }
  }

  public static class CronExpression
  {
    public static bool IsValidExpression(string cronExpression)
    {
      return Q3::Quartz.CronExpression.IsValidExpression(cronExpression);
    }
  }

  /// <summary>
  /// Repeating triggers fire every interval from their StartTimeUtc, a repeat count of -1 for ever;
  /// daily, weekly and monthly triggers fire at that local time.
  /// </summary>
  public static class TriggerUtils
  {
    public static Trigger MakeSecondlyTrigger(string trigName, int intervalInSeconds, int repeatCount)
    {
      return MakeRepeatingTrigger(trigName, TimeSpan.FromSeconds(intervalInSeconds), repeatCount);
    }

    public static Trigger MakeMinutelyTrigger(string trigName, int intervalInMinutes, int repeatCount)
    {
      return MakeRepeatingTrigger(trigName, TimeSpan.FromMinutes(intervalInMinutes), repeatCount);
    }

    public static Trigger MakeHourlyTrigger(string trigName, int intervalInHours, int repeatCount)
    {
      return MakeRepeatingTrigger(trigName, TimeSpan.FromHours(intervalInHours), repeatCount);
    }

    public static Trigger MakeDailyTrigger(string trigName, int hour, int minute)
    {
      return new Trigger(trigName, null, Q3::Quartz.CronScheduleBuilder.DailyAtHourAndMinute(hour, minute));
    }

    public static Trigger MakeWeeklyTrigger(string trigName, DayOfWeek dayOfWeek, int hour, int minute)
    {
      return new Trigger(trigName, null, Q3::Quartz.CronScheduleBuilder.WeeklyOnDayAndHourAndMinute(dayOfWeek, hour, minute));
    }

    public static Trigger MakeMonthlyTrigger(string trigName, int dayOfMonth, int hour, int minute)
    {
      return new Trigger(trigName, null, Q3::Quartz.CronScheduleBuilder.MonthlyOnDayAndHourAndMinute(dayOfMonth, hour, minute));
    }

    private static Trigger MakeRepeatingTrigger(string trigName, TimeSpan interval, int repeatCount)
    {
      // Quartz 3 also reads a repeat count of -1 as "for ever".
      return new Trigger(trigName, null, Q3::Quartz.SimpleScheduleBuilder.Create().WithInterval(interval).WithRepeatCount(repeatCount));
    }
  }

  public interface ISchedulerFactory
  {
    IScheduler GetScheduler();
  }

  public interface IScheduler
  {
    void AddJob(JobDetail jobDetail, bool replace);

    void ScheduleJob(Trigger trigger);

    void AddGlobalJobListener(IJobListener jobListener);

    void Start();

    void PauseAll();

    void ResumeAll();

    string[] GetJobNames(string groupName);

    void DeleteJob(string jobName, string groupName);

    void Shutdown(bool waitForJobsToComplete);
  }
}
