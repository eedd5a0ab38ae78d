// Part of the stand-in for the Quartz.NET 1.x API (see Quartz.cs): the scheduler, which hands each
// call on to a Quartz 3.0.7 scheduler and waits for it.
extern alias Q3;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Quartz.Impl
{
  public class StdSchedulerFactory : ISchedulerFactory
  {
    public IScheduler GetScheduler()
    {
      return new Scheduler(new Q3::Quartz.Impl.StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult());
    }
  }

  class Scheduler : IScheduler
  {
    private Q3::Quartz.IScheduler scheduler;

    public Scheduler(Q3::Quartz.IScheduler scheduler)
    {
      this.scheduler = scheduler;
    }

    public void AddJob(JobDetail jobDetail, bool replace)
    {
      Q3::Quartz.IJobDetail job = Q3::Quartz.JobBuilder.Create<JobAdapter>()
        .WithIdentity(jobDetail.Name, jobDetail.Group)
        .UsingJobData(new Q3::Quartz.JobDataMap { { JobAdapter.JobTypeKey, jobDetail.JobType } })
        .Build();
      // Stored before it has a trigger, so that ScheduleJob can bind triggers to it.
      scheduler.AddJob(job, replace, true).GetAwaiter().GetResult();
    }

    public void ScheduleJob(Trigger trigger)
    {
      Q3::Quartz.ITrigger t = Q3::Quartz.TriggerBuilder.Create()
        .WithIdentity(trigger.Name, trigger.Group)
        .ForJob(trigger.JobName, trigger.JobGroup)
        .WithDescription(trigger.Description)
        .StartAt(new DateTimeOffset(trigger.StartTimeUtc))
        .WithSchedule(trigger.Schedule)
        .Build();
      scheduler.ScheduleJob(t).GetAwaiter().GetResult();
    }

    public void AddGlobalJobListener(IJobListener jobListener)
    {
      scheduler.ListenerManager.AddJobListener(new JobListenerAdapter(jobListener));
    }

    public void Start()
    {
      scheduler.Start().GetAwaiter().GetResult();
    }

    public void PauseAll()
    {
      scheduler.PauseAll().GetAwaiter().GetResult();
    }

    public void ResumeAll()
    {
      scheduler.ResumeAll().GetAwaiter().GetResult();
    }

    public string[] GetJobNames(string groupName)
    {
      return scheduler.GetJobKeys(Q3::Quartz.Impl.Matchers.GroupMatcher<Q3::Quartz.JobKey>.GroupEquals(groupName))
        .GetAwaiter().GetResult().Select(key => key.Name).ToArray();
    }

    public void DeleteJob(string jobName, string groupName)
    {
      scheduler.DeleteJob(new Q3::Quartz.JobKey(jobName, groupName)).GetAwaiter().GetResult();
    }

    public void Shutdown(bool waitForJobsToComplete)
    {
      scheduler.Shutdown(waitForJobsToComplete).GetAwaiter().GetResult();
    }
  }

  /// <summary>
  /// The Quartz 3 job that runs a 1.x job of the type that its job data names.
  /// </summary>
  class JobAdapter : Q3::Quartz.IJob
  {
    internal const string JobTypeKey = "JobType";

    public Task Execute(Q3::Quartz.IJobExecutionContext context)
    {
      JobExecutionContext jobContext = Convert(context);
      ((IJob)Activator.CreateInstance(jobContext.JobDetail.JobType)).Execute(jobContext);
      return Task.CompletedTask;
    }

    internal static JobExecutionContext Convert(Q3::Quartz.IJobExecutionContext context)
    {
      // The trigger handed to jobs and listeners is rebuilt from its keys. It has no schedule, a
      // null Description, and a StartTimeUtc set at the moment of conversion. Quartz.NET 1.x, by
      // contrast, hands over the trigger that fired.
      Trigger trigger = new Trigger(context.Trigger.Key.Name, context.Trigger.Key.Group, null);
      trigger.JobName = context.Trigger.JobKey.Name;
      trigger.JobGroup = context.Trigger.JobKey.Group;
      trigger.FireInstanceId = context.FireInstanceId;
      return new JobExecutionContext
      {
        Trigger = trigger,
        JobDetail = new JobDetail(context.JobDetail.Key.Name, context.JobDetail.Key.Group, (Type)context.JobDetail.JobDataMap[JobTypeKey]),
        Recovering = context.Recovering,
        RefireCount = context.RefireCount,
        ScheduledFireTimeUtc = context.ScheduledFireTimeUtc.HasValue ? context.ScheduledFireTimeUtc.Value.UtcDateTime : (DateTime?)null,
        FireTimeUtc = context.FireTimeUtc.UtcDateTime
      };
    }
  }

  /// <summary>
  /// Hands each Quartz 3 job event on to a 1.x job listener.
  /// </summary>
  class JobListenerAdapter : Q3::Quartz.IJobListener
  {
    private IJobListener listener;

    public JobListenerAdapter(IJobListener listener)
    {
      this.listener = listener;
    }

    public string Name
    {
      get { return listener.Name; }
    }

    public Task JobToBeExecuted(Q3::Quartz.IJobExecutionContext context, CancellationToken cancellationToken)
    {
      listener.JobToBeExecuted(JobAdapter.Convert(context));
      return Task.CompletedTask;
    }

    public Task JobExecutionVetoed(Q3::Quartz.IJobExecutionContext context, CancellationToken cancellationToken)
    {
      listener.JobExecutionVetoed(JobAdapter.Convert(context));
      return Task.CompletedTask;
    }

    public Task JobWasExecuted(Q3::Quartz.IJobExecutionContext context, Q3::Quartz.JobExecutionException jobException, CancellationToken cancellationToken)
    {
      listener.JobWasExecuted(JobAdapter.Convert(context), jobException == null ? null : new JobExecutionException(jobException));
      return Task.CompletedTask;
    }
  }
}
