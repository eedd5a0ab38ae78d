using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Common.Logging;
using Common.Logging.Simple;
using Xunit;

// Service instances share Quartz's default scheduler and the log adapter, and Application refuses a
// second STBKeepAlive process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace STBKeepAlive.Tests
{
  /// <summary>
  /// Takes the place of the configured log adapter and keeps every message, from whichever thread
  /// logs it.
  /// </summary>
  class LogCapture : ILoggerFactoryAdapter
  {
    private List<string> messages = new List<string>();

    public LogCapture()
    {
      LogManager.Adapter = this;
    }

    public ILog GetLogger(Type type)
    {
      return GetLogger(type.FullName);
    }

    public ILog GetLogger(string key)
    {
      return new Logger(this, key);
    }

    public int Count(string text)
    {
      lock (messages) return messages.Count(m => m.Contains(text));
    }

    /// <summary>
    /// Waits up to 20 s for the text to be logged count times.
    /// </summary>
    public bool WaitFor(string text, int count = 1)
    {
      Stopwatch watch = Stopwatch.StartNew();
      while (Count(text) < count && watch.Elapsed.TotalSeconds < 20) Thread.Sleep(100);
      return Count(text) >= count;
    }

    class Logger : AbstractSimpleLogger
    {
      private LogCapture owner;

      public Logger(LogCapture owner, string name)
        : base(name, LogLevel.All, false, false, false, null)
      {
        this.owner = owner;
      }

      protected override void WriteInternal(LogLevel level, object message, Exception exception)
      {
        lock (owner.messages) owner.messages.Add(message.ToString());
      }
    }
  }
}
