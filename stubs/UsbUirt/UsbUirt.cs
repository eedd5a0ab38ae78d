// Stand-in for the USB-UIRT infrared transmitter and its managed wrapper, which no registry serves
// and whose device these machines lack. It sends nothing: it checks that the code is Pronto hex,
// prints what would reach the device and completes on another thread, as the device would.
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;

namespace UsbUirt {
    public enum CodeFormat {
        Pronto
    }

    public class TransmitCompletedEventArgs : AsyncCompletedEventArgs {
        internal TransmitCompletedEventArgs(Exception error)
            : base(error, false, null) {
        }
    }

    public class Controller : IDisposable {
        public delegate void TransmitCompletedEventHandler(object sender, TransmitCompletedEventArgs e);

        public event TransmitCompletedEventHandler TransmitCompleted;

        public bool BlinkOnTransmit { get; set; }

        /// <summary>
        /// The device refuses a code that is not Pronto hex words; the refusal comes back as the
        /// Error of the completion event.
        /// </summary>
        public void TransmitAsync(string irCode, CodeFormat codeFormat, int repeatCount, TimeSpan inactivityWaitTime) {
            ThreadPool.QueueUserWorkItem(delegate {
                Exception error = null;
                if (irCode == null || !Regex.IsMatch(irCode.Trim(), "^[0-9A-Fa-f]{4}(\\s+[0-9A-Fa-f]{4})*$")) {
                    error = new ArgumentException("Not a Pronto IR code: " + irCode);
                } else {
                    Console.WriteLine("[USB-UIRT] x{0} {1}", repeatCount, irCode);
                }
                TransmitCompletedEventHandler handler = TransmitCompleted;
                if (handler != null) handler(this, new TransmitCompletedEventArgs(error));
            });
        }

        public void Dispose() {
        }
    }
}
