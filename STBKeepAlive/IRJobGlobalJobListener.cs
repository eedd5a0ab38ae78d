/*
 * Quartz job listener that Service.StartService registers globally. After each job execution,
 * whatever its exception argument, it passes the context to Service.ExecuteJob, which checks
 * lateness and queues that job's IR commands. The other callbacks do nothing.
 */
using Quartz;

namespace STBKeepAlive
{
  class IRJobGlobalJobListener : IJobListener
  {
    Service service;

    public IRJobGlobalJobListener(Service service)
    {
      this.service = service;
    }

    public void JobExecutionVetoed(JobExecutionContext context)
    {    }

    public void JobToBeExecuted(JobExecutionContext context)
    {    }

    public void JobWasExecuted(JobExecutionContext context,
           JobExecutionException jobException)
    {      
      service.ExecuteJob(context);
    }

    public string Name
    {
      get { return "IRJobGlobalJobListener"; }
    }
  }
}
