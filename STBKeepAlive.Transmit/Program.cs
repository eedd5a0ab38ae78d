/*
 * Sends one infrared code through a USB-UIRT controller and reports the outcome as the process
 * exit code. Main uses either the built-in Pronto code sent once, or a count and a Pronto string
 * taken from exactly two arguments. It starts an asynchronous transmit, then checks a static flag
 * once per second for up to five seconds. The completion handler either sets that flag or ends the
 * process with -3 on error.
 */
using System;
using UsbUirt;

namespace STBKeepAlive.Transmit {
    class Program {
        /// <summary>
        /// Set by the completion handler; read by Main's wait loop and by its choice of exit code.
        /// </summary>
        private static bool exitProgram;

        static void Main(string[] args) {
            try {
                int count = 1;

                // Pronto hex for the 'OK' button.
                string irDataInPronto = "0000 0070 0000 0024 000F 000B 0006 000B 0006 0017 0006 000B 0006 001D 0006 0011 0006 000B 0006 000B 0006 000B 0006 000B 0006 0017 0006 0011 0006 0017 0006 0011 0006 0011 0006 001D 0006 000B 0006 0C87 000F 000B 0006 000B 0006 0017 0006 000B 0006 001D 0006 0011 0006 000B 0006 000B 0006 000B 0006 000B 0006 0017 0006 0011 0006 0017 0006 0011 0006 0011 0006 001D 0006 000B 0006 0C86";

                // Any other argument count, such as one or three, falls back to the default code
                // with a count of 1.
                if (args.Length != 2) {
                    Console.WriteLine("[STBKeepAlive.Transmit] USING DEFAULT IR COMMAND 'OK' FOR Uverse Motorola VIP1200 STB.");
                }

                if (args.Length == 2) {
                    // A count that is not a number throws, and Main exits with -1.
                    count = int.Parse(args[0]);

                    irDataInPronto = args[1];
                }

                Controller usbuirtController = new Controller();

                usbuirtController.BlinkOnTransmit = true;

                // The handler is attached before the transmit starts, so a completion raised at
                // any point after that call reaches it.
                usbuirtController.TransmitCompleted +=
                        new Controller.TransmitCompletedEventHandler(usbuirtController_TransmitCompleted);

                Console.WriteLine("[STBKeepAlive.Transmit] TRANSMITTING IR DATA TO USBUIRT ... {0}", irDataInPronto);

                // Main does not wait here; it learns the result only through the handler and
                // exitProgram.
                usbuirtController.TransmitAsync(
                    irDataInPronto,
                    CodeFormat.Pronto,
                    count,
                    TimeSpan.Zero);

                // 1000ms * 5 times AKA 5 seconds until the loop sees exitProgram as true
                for (int elapsedSeconds = 0; !exitProgram && elapsedSeconds < 5; elapsedSeconds++) {
                    System.Threading.Thread.Sleep(1000);
                }

                usbuirtController.Dispose();

                // Exit code 0 after completion, -2 when the five-second wait ran out first.
                Environment.Exit(exitProgram ? 0 : -2);
            } catch (Exception exceptionObj) {
                Console.Error.WriteLine("[STBKeepAlive.Transmit] TRANSMISSION TO USBUIRT FAILED.");
                Console.Error.WriteLine("[STBKeepAlive.Transmit] ERROR: " + exceptionObj.ToString());
                Environment.Exit(-1);
            }
        }

        static void usbuirtController_TransmitCompleted(object sender, TransmitCompletedEventArgs e) {
            // An error ends the whole process here with -3, before the flag is set, so Main's loop
            // and Dispose are never reached.
            if (e.Error != null) {
                Console.Error.WriteLine("[STBKeepAlive.Transmit] TRANSMISSION TO USBUIRT FAILED.");
                Console.Error.WriteLine("[STBKeepAlive.Transmit] ERROR: " + e.Error.ToString());
                Environment.Exit(-3);
            } else {
                Console.WriteLine("[STBKeepAlive.Transmit] TRANSMISSION TO USBUIRT COMPLETE.");
            }
            // Set on success, so the wait loop stops early.
            exitProgram = true;
        }
    }
}
