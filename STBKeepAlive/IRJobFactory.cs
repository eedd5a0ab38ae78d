using System;
using System.Configuration;
using Common.Logging;

namespace STBKeepAlive
{
    public class IRJobFactory
    {
        /// <summary>
        /// Returns null only when reading the section throws; a missing section also gives null
        /// from GetSection.
        /// </summary>
        public static IRJob[] GetEvents()
        {
            try
            {
                // "Jobs" must match the section name registered for BasicConfigurator in the
                // configuration file.
                return (IRJob[])ConfigurationManager.GetSection("Jobs");
            }
            catch (Exception e)
            {
                ILog log = LogManager.GetLogger(typeof(IRJobFactory));
                log.Error(e.ToString(), e);
                return null;
            }
        }
    }
}
