/*
 * Quartz job type whose Execute body is empty.
 */
using Quartz;
namespace STBKeepAlive
{
    public class IREventJob : IJob
    {


        public void Execute(JobExecutionContext context) {
        }
    }
}
