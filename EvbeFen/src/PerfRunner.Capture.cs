using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

/// <summary>
/// The rest of PerfRunner: the capture a measurement runs on its worker, and the measurement
/// names the screens list (the result keys).
/// </summary>
internal partial class PerfRunner
{
    public static IReadOnlyDictionary<PerfMeas, string> MeasNames => resultKeys;
    public static IReadOnlyDictionary<PerfMeas, string> MeasurementNames => resultKeys;

    /// <summary>
    /// Logs the perf parameters of the ECM until Track or OnData sets done (limits passed, speed
    /// dropped, cancelled) or the logger fails; a logger error is thrown again here.
    /// </summary>
    private void Capture(CancellationToken token, PerfMeas[] measures)
    {
        cancelToken = token;
        startSpeed = GetStartSpeed(measures);
        GetLimits(measures, out minSpeed, out minDistance);
        error = null;
        done.Reset();

        logger = new DataLogger2(Context);
        logger.Channels = new[] { new LogMessage(ecm, LogParams) };
        logger.SampleReceived += OnData;
        logger.ErrorOccurred += OnError;
        logger.Start();
        try
        {
            using (token.Register(() => done.Set()))
                done.WaitOne();
        }
        finally
        {
            logger.Stop();
            logger.SampleReceived -= OnData;
            logger.ErrorOccurred -= OnError;
        }

        if (error != null)
            ExceptionDispatchInfo.Capture(error).Throw();
    }
}
