/*
 * Checks queued licenses against a remote license service one at a time on a background worker and
 * raises an event with what changed. Enqueuing a license, or calling Start, runs a check on the
 * next queued license. Each finished check disposes its worker and then starts the next one until
 * the queue is empty. m_runningCheck links these steps so that an enqueue during a run does not
 * start a second worker. Whether the event is raised at all depends on ChangedDetectionAction.
 */
using System;
using PelroVan.Common.Licensing;
using Pelrovan.Common.Collections;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Threading;
using Pelrovan.Common.Licensing.WebServices;

namespace Pelrovan.Common.Licensing.Monitoring
{
    public class LicenseMonitoringService : IDisposable
    {
        /// <summary>
        /// True from the moment a check is started until the completion handler finds the queue
        /// empty.
        /// </summary>
        bool m_runningCheck;
        /// <summary>
        /// Replaced with a new worker for every license checked.
        /// </summary>
        BackgroundWorker m_worker;
        NotifierQueue<PelroVanLicense> m_monitoringCandidates;
        LicenseDefinitionChangedAction m_changedDetectionAction;
        bool m_disposed;

        public event EventHandler<LicenseDefinitionCheckedEventArgs> LicenseDefinitionChecked;

        public NotifierQueue<PelroVanLicense> MonintoringCandidates
        {
            get { return m_monitoringCandidates; }
        }

        public LicenseDefinitionChangedAction ChangedDetectionAction
        {
            get { return m_changedDetectionAction; }
            set { m_changedDetectionAction = value; }
        }

        /// <summary>
        /// Initializes the License Monitoring Service.
        /// </summary>
        public LicenseMonitoringService()
        {
            // The ItemEnqued subscription makes adding a license enough to start monitoring when
            // no check is running.
            m_monitoringCandidates = new NotifierQueue<PelroVanLicense>();
            m_monitoringCandidates.ItemEnqued += m_monitoringCandidates_ItemEnqued;
            // The default action lets the event reach subscribers.
            m_changedDetectionAction = LicenseDefinitionChangedAction.NotifyOnly;
        }


        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The m_disposed flag makes repeated calls do nothing.
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_worker != null)
                    {
                        if (m_worker.IsBusy)
                        {
                            // Polls once a second until the current check finishes, so Dispose
                            // blocks the caller for up to the length of one check.
                            while (m_worker.IsBusy)
                            {
                                Thread.Sleep(1000);
                            }
                        }

                        m_worker.DoWork -= new DoWorkEventHandler(m_worker_DoWork);
                        m_worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(m_worker_RunWorkerCompleted);

                        // The worker is only disposed here while a run is in progress, as the
                        // completion handler has already disposed it once the queue is empty.
                        if (m_runningCheck)
                        {
                            m_worker.Dispose();
                        }
                    }

                    // Dropping every subscriber stops further notifications from reaching them.
                    this.LicenseDefinitionChecked = null;
                }

                m_disposed = true;
            }
        }


        public void Start()
        {
            // With an empty queue nothing starts; the first later enqueue will start a check
            // instead.
            if (m_monitoringCandidates.Count > 0)
            {
                this.RunCandidateCheck();
            }
        }


        private void RunCandidateCheck()
        {
            // Set before the worker starts so that enqueues made from now on do not start a second
            // worker.
            m_runningCheck = true;
            PelroVanLicense monitoringCandidate = m_monitoringCandidates.Dequeue();
            m_worker = new BackgroundWorker();
            m_worker.WorkerSupportsCancellation = true;
            m_worker.DoWork += new DoWorkEventHandler(m_worker_DoWork);
            m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_worker_RunWorkerCompleted);
            m_worker.RunWorkerAsync(monitoringCandidate);
        }

        private void m_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                PelroVanLicense licenseDefinition = e.Argument as PelroVanLicense;

                // Without a network the result records an aborted attempt with no remote license,
                // and that result is still reported.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    LicenseDefinitionCheckedEventArgs args1 = new LicenseDefinitionCheckedEventArgs(null, licenseDefinition, LicenseDefinitionChange.Undefined, LicenseDefinitionChangeDetectionAttempt.Aborted);
                    e.Result = args1;
                    return;
                }
                
                LicenseServiceClient client = new LicenseServiceClient();

                try
                {
                    PelroVanLicense license = null;
                    LicenseAuthenticationStatus status = client.StartSession(licenseDefinition.UserId, licenseDefinition.Password);
                   
                    // Any status other than these two fetches the license. On LicenseNotFound,
                    // license stays null, e.Result is never set and no event follows.
                    if (status == LicenseAuthenticationStatus.IncorrectPassword)
                    {
                        license = client.ForceGetPelroVanLicense(licenseDefinition.UserId, Properties.Resource.FGPWD);
                    }
                    else if (status != LicenseAuthenticationStatus.LicenseNotFound)
                    {
                        license = client.GetPelroVanLicense();
                    }

                    if (license != null)
                    {
                        LicenseDefinitionCheckedEventArgs args = new LicenseDefinitionCheckedEventArgs(license, licenseDefinition, LicenseDefinitionChange.Undefined);

                        // Each difference adds its own flag to Changes. For example, a new expiry
                        // date with the same product hash yields only the ExpiryDate flag.
                        if (license.ExpiryDate != licenseDefinition.ExpiryDate)
                        {
                            args.Changes |= LicenseDefinitionChange.ExpiryDate;
                        }

                        if (license.GetLicensedProductsHashCode() != licenseDefinition.GetLicensedProductsHashCode())
                        {
                            args.Changes |= LicenseDefinitionChange.LicensedProducts;
                        }

                        args.ChangeDetectionAttempt = LicenseDefinitionChangeDetectionAttempt.Completed;
                        e.Result = args;
                    }
                }
                finally
                {
                    try
                    {
                        // The session is closed whatever happened above, and errors while closing
                        // are ignored so that they do not hide the outcome.
                        if (client != null && client.ChannelOpen)
                        {
                            client.EndSession();
                        }
                    }
                    catch { }
                }
            }
            catch (PelroVanException)
            {
                // NOP, catch as usual
            }
            catch (Exception)
            {
                // NOP, catch as usual
            }
        }

        /// <summary>
        /// Handlers are detached and the worker is disposed before anything else, so each worker
        /// serves exactly one license.
        /// </summary>
        private void m_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_worker.DoWork -= new DoWorkEventHandler(m_worker_DoWork);
            m_worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(m_worker_RunWorkerCompleted);
            m_worker.Dispose();

            // A failed check leaves Result null, so it raises no event but still moves the queue
            // on.
            if (e.Result != null)
            {
                LicenseDefinitionCheckedEventArgs result = e.Result as LicenseDefinitionCheckedEventArgs;

                if (result != null)
                {
                    this.OnLicenseDefinitionChecked(result);
                }
            }

            // Chaining from here works through the queue one license at a time. The flag is only
            // cleared once the queue is drained.
            if (m_monitoringCandidates.Count > 0)
            {
                this.RunCandidateCheck();
            }
            else
            {
                m_runningCheck = false;
            }
        }

        private void m_monitoringCandidates_ItemEnqued(object sender, GenericEventArgs<PelroVanLicense> e)
        {
            if (!m_runningCheck)
            {
                this.RunCandidateCheck();
            }
        }

        /// <summary>
        /// Only the NotifyOnly and NotityAndOverwriteLocalCopy actions reach subscribers; any other
        /// action value suppresses the event. Exceptions from handlers are ignored so that the
        /// queue keeps moving.
        /// </summary>
        private void OnLicenseDefinitionChecked(LicenseDefinitionCheckedEventArgs arg)
        {
            try
            {
                if (this.LicenseDefinitionChecked != null)
                {
                    if (m_changedDetectionAction == LicenseDefinitionChangedAction.NotifyOnly ||
                        m_changedDetectionAction == LicenseDefinitionChangedAction.NotityAndOverwriteLocalCopy)
                    {
                        this.LicenseDefinitionChecked(this, arg);
                    }
                }
            }
            catch { }
        }
    }
}
