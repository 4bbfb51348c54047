/*
 * Asks the release server, one product at a time, whether newer software exists for each of eight
 * products, and starts a background download for every product that has one. The checks run one
 * after another on the worker thread, while the downloads then run at the same time. The page ends
 * with the next event. If nothing was downloaded, that happens after the last product; otherwise
 * it happens when the shared counter reaches zero, once all downloads and the loop have finished.
 */
using Client.Business;
using Client.Legacy;
using Client.Models;
using Client.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Client.ViewModels
{
    public class DownloadViewModel : BaseViewModel
    {
        /// <summary>
        /// Each name is passed lowercased to DeploymentClient and uppercased to
        /// Helper.GetFirmwareDir.
        /// </summary>
        private List<Deployment> Deployments;

        /// <summary>
        /// This worker thread and the completion handlers, which may run on other threads, both
        /// write the counter, so increments and decrements go through Interlocked.
        /// </summary>
        private int UpdateCounter;

        public DownloadViewModel(System.Windows.Window view) : base(view)
        {            
            Deployments = new List<Deployment>();
            Deployments.Add(new Deployment() { DownloadProductName = "BRADEDEX_M3" });
            Deployments.Add(new Deployment() { DownloadProductName = "BRADEDEX_M3_OLR" });
            Deployments.Add(new Deployment() { DownloadProductName = "BRADEDEX_M2" });
            Deployments.Add(new Deployment() { DownloadProductName = "BRADEDEX_M3_CHICKENTRACKER" });
            Deployments.Add(new Deployment() { DownloadProductName = "BRADEDEX_LIVE_CLUBSYSTEM" });
            Deployments.Add(new Deployment() { DownloadProductName = "BRADEDEX_LIVE_CLUBSYSTEM_BE" });
            Deployments.Add(new Deployment() { DownloadProductName = "BRADEDEX_SMARTHUB5" });
            Deployments.Add(new Deployment() { DownloadProductName = "BRADEDEX_SMARTHUB4" });
            StatusTitle = "Contacting release.vendor.example to get the latest software";
            ProgressBarRunning = true;
        }

        public void Start()
        {
            BackgroundWorker aWorker = new BackgroundWorker();
            aWorker.DoWork += new DoWorkEventHandler(DeploymentClientUpdate);
            aWorker.RunWorkerAsync();
            return;
        }

        private void DeploymentClientUpdate(object sender, DoWorkEventArgs e)
        {
            // UpdateCounter counts the downloads still running, plus one that this loop holds until
            // it has checked every product, so a download that completes early cannot end the page.
            // It rises for each available update and falls in the completion handler.
            UpdateCounter = 1;
            bool downloading = false;
            for (int dc = 0; dc < Deployments.Count; dc++)
            {
                DeploymentClient deploymentClient = new DeploymentClient(Deployments[dc].DownloadProductName.ToLower(), Settings.Default.DownloadServer, Helper.GetProductDir(), Helper.GetFirmwareDir(Deployments[dc].DownloadProductName.ToUpper()));
                switch (deploymentClient.Check_Updates())
                {
                    case DeploymentClient.returnvalues.CONNECTION_ERROR:
                    case DeploymentClient.returnvalues.FILE_NOT_FOUND:
                    case DeploymentClient.returnvalues.GENERAL_ERROR:
                        // When no download has started, only the last product's result decides the
                        // closing message: connection errors on earlier products are passed over,
                        // and a last product with no update reports that syncing finished.
                        if (dc == Deployments.Count - 1 && !downloading)
                        {
                            StatusInformation = "Could not connect to release server";
                            NextButtonEnabled = true;
                            ProgressBarRunning = false;
                            FireNextEvent("");
                        }
                        break;
                    case DeploymentClient.returnvalues.NO_UPDATE_AVAILABLE:
                        if (dc == Deployments.Count - 1 && !downloading)
                        {
                            StatusInformation = "Synchronizing with www.vendor.example finished";
                            NextButtonEnabled = true;
                            ProgressBarRunning = false;
                            FireNextEvent("");
                        }
                        break;
                    case DeploymentClient.returnvalues.UPDATE_AVAILABLE:
                        StatusInformation = "Synchronizing with www.vendor.example";
                        downloading = true;
                        // The count rises before UpdateAsync starts, so every decrement in the
                        // handler has a matching increment. With two updates the count goes 1, 2,
                        // 3; the two completions bring it back to 1, and the loop's own call takes
                        // it to 0.
                        Interlocked.Increment(ref UpdateCounter);
                        // The handler is subscribed before the download starts, so a fast
                        // completion is not missed.
                        deploymentClient.UpdateComplete += DeploymentClientUpdateComplete;
                        deploymentClient.UpdateAsync(false);
                        break;
                    default:
                        break;
                }
            }

            // Releases the loop's own count: the last download to complete ends the page, or this
            // call does when all have completed already.
            if (downloading)
            {
                DeploymentClientUpdateComplete(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whichever decrement reaches zero, on whatever thread, ends the page; every other call
        /// only lowers the count.
        /// </summary>
        private void DeploymentClientUpdateComplete(object sender, EventArgs e)
        {
            if (Interlocked.Decrement(ref UpdateCounter) == 0)
            {
                StatusInformation = "Synchronizing with www.vendor.example finished";
                NextButtonEnabled = true;
                ProgressBarRunning = false;
                FireNextEvent("");
            }
        }
    }
}
