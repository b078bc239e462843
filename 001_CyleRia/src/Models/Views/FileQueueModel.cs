/*
 * Groups a queued file with its cancellation source and the progress reporters used while it
 * downloads.
 */
using System;
using System.Threading;

namespace CyleRia.Models.Views
{
    public class FileQueueModel
    {
        public FileModel File { get; set; }

        public CancellationTokenSource CancelationSource { get; set; }

        public IProgress<double> ProgressUi { get; set; }

        public Progress<(FileModel file, IProgress<double> progressUi)> Progress { get; set; }
    }
}
