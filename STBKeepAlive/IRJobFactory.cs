using System;
using System.Configuration;
using Common.Logging;

namespace STBKeepAlive
{
    public class IRJobFactory
    {
        /// <summary>
        /// Returns null when reading the section throws, and when the section is missing, as
        /// GetSection then gives null.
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
