/*
 * Stand-ins for the maker's operation runner, progress interfaces and trace: an OperationRunner runs
 * its work on the caller's thread when blocking, else on the thread pool, then calls back.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using com.ibm.team.foundation.ui.client;

namespace com.ibm.team.foundation.ui.client
{
    public interface IProgressViewer
    {
        void Finish(bool isCanceled);
    }
}

namespace com.ibm.team.foundation.core.operationrunner
{
    public interface IProgressMonitor
    {
    }

    public class OperationRunner<TInput, TResult>
    {
        private class ProgressMonitor : IProgressMonitor
        {
        }

        private readonly IProgressViewer viewer;

        public OperationRunner(IProgressViewer viewer)
        {
            this.viewer = viewer;
        }

        public bool IsBlocking { get; set; }

        public void Run(Func<TInput, IProgressMonitor, TResult> work, TInput input, Action<TInput, TResult, bool, Exception> done)
        {
            Action run = delegate
            {
                TResult result = default(TResult);
                Exception error = null;
                try
                {
                    result = work(input, new ProgressMonitor());
                }
                catch (Exception e)
                {
                    error = e;
                }
                if (viewer != null)
                {
                    viewer.Finish(false);
                }
                if (done != null)
                {
                    done(input, result, false, error);
                }
            };
            if (IsBlocking)
            {
                run();
            }
            else
            {
                Task.Run(run);
            }
        }
    }
}

namespace com.ibm.team.RTC.NET.diagnostic
{
    public static class RTCTrace
    {
        public static void Msg(TraceLevel level, string message)
        {
            Trace.WriteLine(level + ": " + message);
        }
    }
}
