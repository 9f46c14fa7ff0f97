/*
 * Caps how many operations run at once through named Windows semaphores, shows blocking dialogs
 * when a result table is too large or a cap is hit, and checks whether a fixed host answers a
 * ping. AcquireInstanceLock and ReleaseInstanceLock are a pair sharing the static
 * instanceSemaphore field, so each successful acquire should be matched by one release.
 * AcquireSharedSlot works only when singleInstanceEnabled is false: it probes the shared
 * semaphore, then starts a background thread running HoldSlotUntilExit, which keeps one slot taken
 * until the calling thread ends. Both lock paths first open an existing semaphore by name and
 * create one only when opening throws.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Threading;

namespace SyleNor
{
    public sealed class ProtosHelp
    {
        internal static readonly string FirstTextResource = "";
        internal static readonly string SecondTextResource = "";
        internal static string ThirdTextResource = "";
        internal static readonly string FourthTextResource = "";
        internal static readonly string FifthTextResource = "";
        internal static string FirstCachedText = "";
        internal static string SecondCachedText = "";
        internal static string ThirdCachedText = "";
        internal static string FourthCachedText = "";
        internal static readonly string FirstLabelText = "";
        internal static readonly string SecondLabelText = "";
        internal static readonly string ThirdLabelText = "";
        internal static readonly string FourthLabelText = "";
        internal static string CurrentStatusText = "";
        internal static readonly string FallbackText = "";
        private static bool initialized = false;
        private static bool shuttingDown = false;
        /// <summary>
        /// Initial and maximum count of the instance semaphore when this process creates it;
        /// AcquireSharedSlot creates the shared semaphore with twice this, so 3 gives 6 slots.
        /// </summary>
        internal static int MaxConcurrentInstances = 3;
        /// <summary>
        /// ValidateRowCount compares against this: 10000 rows pass, 10001 trigger the dialog and
        /// exception.
        /// </summary>
        internal static int MaxRowCount = 10000;
        /// <summary>
        /// While true, AcquireSharedSlot returns without touching any semaphore.
        /// </summary>
        internal static bool singleInstanceEnabled = true;
        /// <summary>
        /// Other constants.
        /// </summary>
        private static readonly int waitTimeoutSeconds = 0;
        /// <summary>
        /// Seconds to pause after a limit message before the thread is aborted, multiplied by 1000
        /// for Thread.Sleep.
        /// </summary>
        private static readonly int limitDelaySeconds = 10;
        private static readonly string instanceSemaphoreName = "";
        /// <summary>
        /// Kept static so ReleaseInstanceLock releases the same handle AcquireInstanceLock waited
        /// on.
        /// </summary>
        private static Semaphore instanceSemaphore;
        private static readonly string sharedSemaphoreName = "";
        /// <summary>
        /// Assigned by both AcquireSharedSlot and the background HoldSlotUntilExit thread, each
        /// storing a freshly opened or created handle.
        /// </summary>
        private static Semaphore sharedSemaphore;

        internal static bool IsInitialized()
        {
            return initialized;
        }

        internal static bool IsShuttingDown()
        {
            return shuttingDown;
        }

        /// <summary>
        /// ShowDialog is modal, so BringToFront runs only after the form has closed.
        /// </summary>
        public static void ProductInformation()
        {
            TrackUsage(false);
            ProductInformationUi.ProductInformationForm productInformationForm = new ProductInformationUi.ProductInformationForm();
            productInformationForm.ShowDialog();
            productInformationForm.BringToFront();
        }

        /// <summary>
        /// The body is empty, so every call to it currently has no effect.
        /// </summary>
        internal static void TrackUsage(bool internalCall = true, bool verbose = false)
        {
        }

        internal static void ValidateRowCount(MatrixTable ResultMatrix)
        {
            TrackUsage(true);
            // A null or empty table returns at once without any row check.
            if ((ResultMatrix == null) || ResultMatrix.IsEmpty)
            {
                return;
            }
            if (ResultMatrix.RowCount > MaxRowCount)
            {
                var localForm_MessageBox = new Form_MessageBox("Warning maximum of " + MaxRowCount + " template logging with using the ResultManager results is a completion of manufacturing scope for software to become public for the consumption of this business rule workbench for statistical exceptions use of software and cannot be used in more than a production mode by workbench but alternatively filed for pro mode application: buyer notified by email.", "Logging Alert", "1/(Use Rule.2)* software holding memory over set/assigned time for buss rules and workbenchs for resolution action involved = Transition", "Pro Mode Application Diagnostic.2");
                // ShowDialog blocks until the form closes, so the delay and the exception
                // come after the user dismisses it.
                localForm_MessageBox.ShowDialog();
                localForm_MessageBox.BringToFront();
                Thread.Sleep(5000);
                // Callers see this exception only after the dialog is dismissed and the
                // five-second pause ends.
                throw new System.Exception("Business logic exception failed to load");
            }
        }

        /// <summary>
        /// Sends one ping with a 32-byte buffer and a 1000 ms timeout; any exception leaves the
        /// result false, so false covers both no reply and an error.
        /// </summary>
        internal static bool IsServerReachable()
        {
            bool parse_result = false;
            try
            {
                Ping pingSender = new Ping();
                string @string = "203.0.113.10";
                byte[] buffer = new byte[32];
                int timeout = 1000;
                PingOptions pingOptions = new PingOptions();
                PingReply reply = pingSender.Send(@string, timeout, buffer, pingOptions);
                parse_result = reply.Status == IPStatus.Success;
            }
            catch
            {
            }
            return parse_result;
        }

        internal static void AcquireInstanceLock(string process_id)
        {
            try
            {
                try
                {
                    // OpenExisting throws when no semaphore has this name, and the catch then
                    // creates one with all MaxConcurrentInstances slots free.
                    instanceSemaphore = Semaphore.OpenExisting(instanceSemaphoreName);
                }
                catch (Exception)
                {
                    instanceSemaphore = new Semaphore(MaxConcurrentInstances, MaxConcurrentInstances, instanceSemaphoreName);
                }
                // WaitOne returns false when no slot is free; true takes one slot that stays taken
                // until ReleaseInstanceLock.
                bool limit_reached = !instanceSemaphore.WaitOne(TimeSpan.FromSeconds(waitTimeoutSeconds));
                if (limit_reached)
                {
                    System.Windows.Forms.MessageBox.Show("Limit of " + MaxConcurrentInstances + " simultaneous operations has been reached.");
                    Thread.Sleep(limitDelaySeconds * 1000);
                    // Aborting raises ThreadAbortException in this thread, which reaches the outer
                    // catch like any other exception.
                    Thread.CurrentThread.Abort();
                    Thread.Sleep(5000);
                }
            }
            catch (Exception localException1)
            {
                // Every failure, the limit path included, surfaces as a plain Exception carrying
                // only the inner message, not the inner exception.
                throw new System.Exception("Robot130 basic processing error handling" + "\r\n" + "Exit reporter.dll received message: " + localException1.Message);
            }
        }

        internal static void ReleaseInstanceLock(string process_id)
        {
            try
            {
                // Releasing when the count is already at its maximum throws
                // SemaphoreFullException, and a null field throws NullReferenceException; both are
                // wrapped below.
                instanceSemaphore.Release(1);
            }
            catch (Exception localException2)
            {
                throw new System.Exception("Robot130 basic processing error handling" + "\r\n" + "Exit reporter.dll received message: " + localException2.Message);
            }
        }

        internal static void AcquireSharedSlot()
        {
            if (!singleInstanceEnabled)
            {
                try
                {
                    sharedSemaphore = Semaphore.OpenExisting(sharedSemaphoreName);
                }
                catch (Exception)
                {
                    sharedSemaphore = new Semaphore(MaxConcurrentInstances * 2, MaxConcurrentInstances * 2, sharedSemaphoreName);
                }
                try
                {
                    // Only checks that a slot is free; it is not kept past the next step.
                    bool hold = sharedSemaphore.WaitOne(TimeSpan.FromSeconds(waitTimeoutSeconds));
                    if (!hold)
                    {
                        System.Windows.Forms.MessageBox.Show("Limit of " + MaxConcurrentInstances + " simultaneous operations has been reached. NOTE: Process must be killed from task manager - if process repeats talk to TELRARO Professional bootstrap provider.");
                        Thread.Sleep(limitDelaySeconds * 1000);
                        Thread.CurrentThread.Abort();
                        Thread.Sleep(10000);
                    }
                    else
                    {
                        // The probe slot is returned at once, and the lasting hold is taken later
                        // by the background thread, so for a moment no slot is held.
                        sharedSemaphore.Release(1);
                        Thread currThread = Thread.CurrentThread;
                        // The calling thread is passed in so the helper can wait for it to finish.
                        var tt = new Thread(new ParameterizedThreadStart(HoldSlotUntilExit));
                        tt.Start(currThread);
                    }
                }
                catch (Exception localException)
                {
                    throw new System.Exception("Error encountered while waiting for semaphore, see additional info: " + localException.Message);
                }
            }
        }

        private static void HoldSlotUntilExit(object th)
        {
            Thread currThread = (Thread)th;
            try
            {
                sharedSemaphore = Semaphore.OpenExisting(sharedSemaphoreName);
            }
            catch (Exception)
            {
                // Created with MaxConcurrentInstances slots, half the count AcquireSharedSlot
                // uses, when this thread is the first to need it.
                sharedSemaphore = new Semaphore(MaxConcurrentInstances, MaxConcurrentInstances, sharedSemaphoreName);
            }
            try
            {
                // Waits with no timeout for a slot, then Join blocks until the calling thread
                // ends, after which the finally gives the slot back.
                sharedSemaphore.WaitOne();
                currThread.Join();
            }
            catch (Exception localException)
            {
                // Thrown on the background thread, so the caller of AcquireSharedSlot never
                // receives it.
                throw new System.Exception("Error encountered while waiting for completion, see additional info: " + localException.Message);
            }
            finally
            {
                sharedSemaphore.Release(1);
            }
        }
    }
}
