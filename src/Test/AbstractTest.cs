using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Test {
    /// <summary>
    /// A "Universal" test base class.
    /// </summary>
    public abstract class AbstractTest {
        private Form owner;
        private bool canceled;
        private bool success;
        private bool doRunInOwnerThread;
        private bool background;
        private int passes;

        private StringBuilder report;

        /// <summary>
        /// Has to be implemented by derived classes.
        /// </summary>
        /// <param name="pass">the current pass</param>
        protected abstract void Execute(int pass);

        /// <summary>
        /// Gets or sets the owner whose thread to use if RunInOwnerThread is true.
        /// </summary>
        public virtual Form Owner {
            get { return owner; }
            set { owner = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating to run the test asynchronously.
        /// </summary>
        public bool Background {
            get { return background; }
            set { background = value; }

        }

        /// <summary>
        /// Gets or sets a flag indicating to cancel a running test.
        /// This should be checked by derived classes frequently.
        /// </summary>
        public bool Canceled {
            get { return canceled; }
            set { canceled = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating the current success status.
        /// </summary>
        public bool Success {
            get { return success; }
            set { success = value; }
        }

        /// <summary>
        /// Gets or sets a report of the test status.
        /// </summary>
        public string Report {
            // The getter returns the whole accumulated log. The setter does not replace the text;
            // each assignment appends one dated line.
            get { return "\n" + report.ToString(); }
            set {
                report.Append(Msg.Date() + " ");
                report.Append(value);
                report.Append("\n");
            }
        }

        /// <summary>
        /// Creates a new instance of the test class.
        /// </summary>
        public AbstractTest()
            : this(null, false) {
        }

        /// <summary>
        /// Creates a new instance of the test class.
        /// </summary>
        /// <param name="anOwner">the owner</param>
        /// <param name="runInOwnerThread"><code>true</code> to run in the owner's thread, otherwise <code>false</code></param>
        public AbstractTest(Form anOwner, bool runInOwnerThread) {
            owner = anOwner;
            background = true;
            doRunInOwnerThread = runInOwnerThread;
            report = new StringBuilder();
        }

        /// <summary>
        /// Starts the test.
        /// </summary>
        public virtual void Start() {
            Start(1);
        }

        /// <summary>
        /// Starts the test.
        /// </summary>
        /// <param name="iterations">no of iterations</param>
        public virtual void Start(int iterations) {
            try {
                Report = GetType().Name + " Started";
                // Cancel and success flags are reset here, so an instance can be started again
                // after a previous run.
                Canceled = false;
                Success = true;
                passes = iterations;
                if (background) {
                    // Runs the first pass asynchronously on a thread-pool thread through the
                    // delegate's BeginInvoke; Start returns at once and exceptions thrown there
                    // are not caught by this try block.
                    new Task(Go).BeginInvoke(0, null, null);
                }
                else {
                    Go(0);
                }
            }
            catch (Exception anE) {

                JLog.Error = anE;
                Success = false;
            }
        }

        /// <summary>
        /// Stops the test (come back to the caller asap)
        /// </summary>
        public virtual void Stop() {
            Report = GetType().Name + " Stopped";
            Canceled = true;
        }

        private void Go(int pass) {
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            // Joining the current thread with a 10 ms timeout never succeeds, so this acts as a
            // short sleep before each pass.
            Thread.CurrentThread.Join(10);
            if (!Canceled) {
                try {
                    if (doRunInOwnerThread) {
                        // Invoke blocks until Execute has run on the owner's UI thread; for
                        // DisplayTest, reading Owner creates the view form when none is set.
                        Owner.Invoke(new MainExecuter(Execute), pass);
                    }
                    else {
                        Execute(pass);
                    }
                } catch (Exception anE) {
                    Report = new Msg(anE).ToString();
                    Canceled = true;
                    Success = false;
                }
            }
            // Passes run from 0 to passes - 1; with iterations of 1 or less only pass 0 runs. A
            // cancel or an exception ends the chain early.
            if (!Canceled && (pass < passes - 1)) {
                if (background) {
                    // Each further pass is queued as a new asynchronous call rather than a loop,
                    // so in background mode no pass holds the stack of the pass before it.
                    new Task(Go).BeginInvoke(pass + 1, null, null);
                } else {
                    Go(pass + 1);
                }
            } else {
                // Cleanup and the final report run exactly once, from whichever pass ends the
                // chain, and they run on that pass's thread.
                Cleanup();
                Report = GetType().Name + (Success ? " Succeeded." : " Failed");
                JLog.Info = Report;
            }
        }

        /// <summary>
        /// Cleans up: called by Go
        /// </summary>
        protected virtual void Cleanup() {
        }

        private delegate void MainExecuter(int pass);
        private delegate void Task(int pass);

    }
}
