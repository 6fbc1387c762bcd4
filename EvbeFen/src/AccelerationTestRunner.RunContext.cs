using System.Runtime.ExceptionServices;
using System.Threading;

/// <summary>
/// The rest of AccelerationTestRunner: the run a measurement does on its worker.
/// </summary>
partial class AccelerationTestRunner
{
    private sealed partial class RunContext
    {
        /// <summary>
        /// Polls the ECM's perf parameters until OnLogData sets the done event (targets passed,
        /// speed dropped, cancelled), the session stops or the poller fails; a poller error is
        /// thrown again here.
        /// </summary>
        public void Execute()
        {
            AccelerationTestRunner owner = Owner;
            owner._cancelToken = CancelToken;
            owner.ResetResults();
            owner._launchSpeed = GetStartSpeed(Measures);
            GetTargets(Measures, out owner._targetSpeed, out owner._targetDistance);
            owner._error = null;
            owner._doneEvent.Reset();

            owner._poller = new LogPoller(owner.VehicleInterface);
            owner._poller.Definitions = new[] { new ParamBlock(owner._ecuInfo, owner.LogParams) };
            owner._poller.DataReceived += owner.OnLogData;
            owner._poller.ErrorOccurred += owner.OnLogError;
            owner._poller.Start();
            try
            {
                using (CancelToken.Register(() => owner._doneEvent.Set()))
                    owner._doneEvent.WaitOne();
            }
            finally
            {
                owner._poller.Stop();
                owner._poller.DataReceived -= owner.OnLogData;
                owner._poller.ErrorOccurred -= owner.OnLogError;
            }

            if (owner._error != null)
                ExceptionDispatchInfo.Capture(owner._error).Throw();
        }
    }
}
