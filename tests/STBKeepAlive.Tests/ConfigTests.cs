/*
 * Feeds Jobs sections written inline through BasicConfigurator and checks two things: which jobs
 * and delays survive reading, and what IRJob.ScheduleJob logs for each kind of trigger when a real
 * scheduler is used.
 */
using System.Linq;
using System.Xml;
using Quartz;
using Quartz.Impl;
using Xunit;

namespace STBKeepAlive.Tests
{
  /// <summary>
  /// How the Jobs section is read and how each job's triggers are scheduled.
  /// </summary>
  public class ConfigTests
  {
    /// <summary>
    /// Wraps the fragment in a Jobs element and hands that element to Create as the section, with
    /// no parent and no context.
    /// </summary>
    private static IRJob[] Read(string jobs)
    {
      XmlDocument section = new XmlDocument();
      section.LoadXml("<Jobs>" + jobs + "</Jobs>");
      return (IRJob[])new BasicConfigurator().Create(null, null, section.DocumentElement);
    }

    [Fact]
    public void AMalformedJobKeepsTheJobsBeforeItAndAShortDelayReadsAs100()
    {
      // Job B has a trigger type that is not known, so reading stops there and job C, which comes
      // after it, is lost as well.
      IRJob[] jobs = Read(
        "<Job Name='A'><Commands><Command Delay='5' /><Command Delay='250' /></Commands></Job>" +
        "<Job Name='B'><Triggers><Trigger Type='Yearly' /></Triggers></Job>" +
        "<Job Name='C' />");

      Assert.Equal(new[] { "A" }, jobs.Select(j => j.Name));
      // A delay of 5 is expected to come back as 100, while 250 keeps its value.
      Assert.Equal(new[] { 100, 250 }, jobs[0].Commands.Select(c => c.Delay));
    }

    [Fact]
    public void EachTriggerTypeIsScheduledButADisabledOrInvalidCronTriggerIsNot()
    {
      // Created first, so that it is the log adapter while the job is read and scheduled.
      LogCapture log = new LogCapture();
      IRJob job = Read("<Job Name='All'><Triggers>" +
        "<Trigger Name='S' Type='Secondly' Second='30' />" +
        "<Trigger Name='Mi' Type='Minutely' Minute='30' />" +
        "<Trigger Name='H' Type='Hourly' Hour='4' />" +
        "<Trigger Name='D' Type='Daily' Time='07:30' />" +
        "<Trigger Name='W' Type='Weekly' Day='1' Time='08:00' />" +
        "<Trigger Name='Mo' Type='Monthly' Day='15' Time='09:00' />" +
        "<Trigger Name='C' Type='Cron' CronExpression='0 0/5 * * * ?' />" +
        "<Trigger Name='Off' Type='Secondly' Second='1' Enabled='false' />" +
        "<Trigger Name='Bad' Type='Cron' CronExpression='every day' />" +
        "</Triggers></Job>")[0];

      IScheduler scheduler = new StdSchedulerFactory().GetScheduler();
      try
      {
        job.ScheduleJob(scheduler);
      }
      finally
      {
        // Shut down even when scheduling throws, so the shared default scheduler does not keep
        // running into the next test.
        scheduler.Shutdown(false);
      }

      // Nine triggers go in and seven are added, because Off is disabled and Bad's expression is
      // not valid cron.
      Assert.Equal(7, log.Count("(+) Added trigger"));
      // Day 1 of a weekly trigger is expected to be logged as Monday.
      Assert.Equal(1, log.Count("Every week on [Monday] at"));
      Assert.Equal(1, log.Count("(-) Trigger Disabled: [Off]"));
      Assert.Equal(1, log.Count("(!) Invalid CRON EXPRESSION on trigger [Bad]"));
    }
  }
}
