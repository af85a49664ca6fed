/*
 * Runs one upload at a time on a thread-pool thread and raises progress and completion events
 * through the AsyncOperation captured when the upload starts, so handlers run on the starting
 * thread's synchronization context when there is one. Subclasses do the actual transfer in
 * UploadFile and the stopping in Cancel, and call ReportProgress while transferring.
 * UploadFileAsync sets the busy state and UploadFilesAsyncCancel flags cancellation. The worker
 * clears all per-upload state before it posts completion.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace Milaren.FileSharing
{
    /// <summary>
    /// This class facilitates information about the upload progress
    /// </summary>
    public abstract class UploadClient
    {
        #region Declare Class Variables

        /// <summary>
        /// Created on each UploadFileAsync call. ReportProgress posts through it when it is set;
        /// otherwise it raises the event directly on the calling thread.
        /// </summary>
        private AsyncOperation asyncOperation;

        // Delegate that calls OnUploadProgressChanged on the UI thread.
        private SendOrPostCallback reportUploadProgressChanged;

        // Delegate that calls OnUploadCompleted on the UI thread.
        private SendOrPostCallback uploadOperationCompleted;

        /// <summary>
        /// Request and user state of the running upload, copied into every progress event; both are
        /// null between uploads.
        /// </summary>
        private UploadRequest upload;

        private object userState;

        #endregion Declare Class Variables

        #region Class SendOrPostCallback Event Handlers

        public UploadClient()
        {
            reportUploadProgressChanged =
                new SendOrPostCallback(state => OnUploadProgressChanged((MilarenUploadProgressChangedEventArgs)state));

            // Create a delegate that invokes the method for the completion event.
            uploadOperationCompleted =
                new SendOrPostCallback(state => OnUploadCompleted((UploadCompletedEventArgs)state));
        }

        #endregion Class SendOrPostCallback Event Handlers

        #region Class AsyncOperationCompleted Events

        public event EventHandler<MilarenUploadProgressChangedEventArgs> UploadProgressChanged;

        public event EventHandler<UploadCompletedEventArgs> UploadCompleted;

        #endregion Class AsyncOperationCompleted Events

        #region Public Class Properties

        public virtual bool CancellationPending { get; private set; }

        public virtual bool IsBusy { get; private set; }

        #endregion Public Class Properties

        #region Public Class Methods

        public virtual void UploadFilesAsyncCancel()
        {
            // Cancel runs at most once per upload, because CancellationPending is cleared only
            // when the worker finishes.
            if (IsBusy && !CancellationPending)
            {
                this.CancellationPending = true;
                this.Cancel();
            }
        }

        public virtual void UploadFileAsync(UploadRequest info, object userState = null)
        {
            // Only one upload may run per instance; a second call made while busy throws.
            if (IsBusy)
            {
                throw new InvalidOperationException();
            }

            IsBusy = true;
            this.upload = info;
            this.userState = userState;
            this.asyncOperation = AsyncOperationManager.CreateOperation(null);
            // Local copy so that the worker completes this upload's own operation, even if a new
            // call reassigns the field after IsBusy is cleared.
            var operation = this.asyncOperation;
            ThreadPool.QueueUserWorkItem(state =>
            {
                UploadCompletedEventArgs completedArgs = null;

                try
                {
                    // A missing file never reaches UploadFile; the thrown FileNotFoundException is
                    // caught below and reported like any other failure.
                    if (System.IO.File.Exists(info.FilePath))
                    {
                        var response = UploadFile(info);
                        completedArgs = new UploadCompletedEventArgs(info, response, (Exception)null,
                                this.CancellationPending, userState);
                    }
                    else
                    {
                        throw new System.IO.FileNotFoundException();
                    }
                }

                catch (Exception err)
                {
                    // No exception escapes the worker thread; the completion args carry the error
                    // with a null response.
                    completedArgs = new UploadCompletedEventArgs(info, null, err, this.CancellationPending, userState);
                }

                // Reset happens before the post, so IsBusy is already false when completion
                // handlers run and they can start the next upload.
                this.upload = null;
                this.userState = null;
                this.CancellationPending = false;
                this.IsBusy = false;

                // PostOperationCompleted also ends the operation; OnUploadCompleted then runs
                // through the captured context.
                operation.PostOperationCompleted(this.uploadOperationCompleted, completedArgs);
            });
        }

        #endregion Public Class Methods

        #region Protected Class Methods

        protected abstract void Cancel();

        protected abstract UploadFileResponse UploadFile(UploadRequest info);

        /// <summary>
        /// Meant to be called from the subclass's UploadFile on the worker thread; the percentage
        /// is passed on unchecked.
        /// </summary>
        protected void ReportProgress(int progressPercentage)
        {
            var progressArgs = new MilarenUploadProgressChangedEventArgs(this.upload, progressPercentage, this.userState);
            if (this.asyncOperation != null)
            {
                this.asyncOperation.Post(this.reportUploadProgressChanged, progressArgs);
            }
            else
            {
                this.reportUploadProgressChanged(progressArgs);
            }
        }

        protected void OnUploadProgressChanged(MilarenUploadProgressChangedEventArgs e)
        {
            if (this.UploadProgressChanged != null)
            {
                UploadProgressChanged(this, e);
            }
        }

        protected void OnUploadCompleted(UploadCompletedEventArgs e)
        {
            if (this.UploadCompleted != null)
            {
                UploadCompleted(this, e);
            }
        }

        #endregion Protected Class Methods
    }
}
