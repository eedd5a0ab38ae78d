/*
 * Turns a configuration section into an array of IRJob objects: each Job element found by the
 * XPath "//Job", which searches the whole document the section belongs to, is deserialized with
 * XmlSerializer and appended to the irJob field, which Create then returns. Any exception stops
 * the loop and is only logged, so Create still returns the jobs read before the failure.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Configuration;
using System.Configuration.Install;
using Common.Logging;

namespace STBKeepAlive
{
    public class BasicConfigurator : IConfigurationSectionHandler
    {
        public object Create(Object parent, Object configContext, XmlNode section)
        {
            try
            { 
                XmlNodeList xmlNodeList = section.SelectNodes("//Job");
			    for (int i = 0; i < xmlNodeList.Count; i++)
                {

                    XmlNodeReader reader = new XmlNodeReader(xmlNodeList[i]);

                    XmlSerializer ser = new XmlSerializer(typeof(IRJob));

                    IRJob r = (IRJob)ser.Deserialize(reader);

                    Add(r);
                }
            }
            catch (Exception ex)
            {
                ILog log = LogManager.GetLogger(typeof(BasicConfigurator));
                log.Error(ex.ToString(), ex);
            }
            return irJob;
        }

        /// <summary>
        /// Starts empty so Create returns a zero-length array, not null, when no Job element
        /// exists; being an instance field, repeated Create calls on one handler keep appending.
        /// </summary>
        private IRJob[] irJob = new IRJob[0];

        private void Add(IRJob evt)
        {
            try
            {
                IRJob[] array = new IRJob[irJob.Length + 1];
                Array.Copy(irJob, 0, array, 0, irJob.Length);
                array[irJob.Length] = evt;
                irJob = array;
            }
            catch (Exception ex)
            {
                ILog log = LogManager.GetLogger(typeof(BasicConfigurator));
                log.Error(ex.ToString(), ex);
            }
        }
    }
}
