/*
 * Works out which vehicle is attached and returns a message string for the user. It first listens
 * on the vehicle interface for traffic from another requester, then reads an id through
 * CalibrationReader, then builds a description through EcuProvider. The async methods run the
 * synchronous path on the thread pool and turn each progress callback into a NameIndexPair report.
 * The cancellation token is checked between listen attempts and also handed to the id read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

internal class PageImporter : BaseService
{
    private const string OtherDeviceMessage = "There seems to be another device connected to the CANbus making OBD requests.\nThis will conflict with OBD requests made by the EvbeFen Vehicle Interface.\n\nExamples of aftermarket devices that could cause this problem include:\n- Dashcams\n- Security systems\n- Hardware dashboards\n\nPlease contact your installer to check if this could be the case.\n";
    private const string VehicleNotFoundMessage = "No vehicle was recognised.\nIf you're positive that this vehicle is supported, please send the diagnostic log to EvbeFen support.";
    private const string VehicleGenericMessage = "The vehicle was recognised as generic, which means it was not identified as a known model.\nIf you're positive that this vehicle is supported, please send the diagnostic log to EvbeFen support.";
    private const string VehicleRecognisedFormat = "The vehicle was recognised as '{0}'.\nIf this is incorrect, please send the diagnostic log to EvbeFen support.";

    public PageImporter(IEcuSession vehicleInterface,
                        EcuProvider ecuProvider)
      : base(vehicleInterface, ecuProvider)
    {
    }

    /// <summary>
    /// Same as the cancellable version, but it can never be cancelled.
    /// </summary>
    public async Task<string> DetectVehicleAsync(IProgress<NameIndexPair> progress)
    {
        return await DetectVehicleAsyncCancellable(progress, CancellationToken.None);
    }

    public async Task<string> DetectVehicleAsyncCancellable(IProgress<NameIndexPair> progress,
                                                            CancellationToken cancellationToken)
    {
        // The lambda is never null, so progress.Report runs for every stage message, and progress
        // must therefore not be null.
        return await Task<string>.Run(() => DetectWithCancellation(
            (message, index) => progress.Report(new NameIndexPair(message, index)),
            cancellationToken));
    }

    public string Detect(LogMessageHandler progressMessage)
    {
        return DetectWithCancellation(progressMessage, CancellationToken.None);
    }

    /// <summary>
    /// The checks short-circuit in order, so a detected conflicting device returns before any id
    /// read is tried.
    /// </summary>
    public string DetectWithCancellation(LogMessageHandler progressMessage,
                                         CancellationToken cancellationToken)
    {
        bool otherDeviceFound = DetectConflictingDevice(progressMessage, cancellationToken);
        if (otherDeviceFound)
            return StringTable.GetString(35098);

        string vin = PopulateVin(progressMessage, cancellationToken);
        // A null id from PopulateVin is the only case that gives the not-found message.
        if (vin == null)
            return StringTable.GetString(35026);

        // Ids equal to either of these two table strings count as generic and skip
        // EcuProvider.Create.
        if (vin == StringTable.GetString(34963) ||
            vin == StringTable.GetString(34978))
        {
            return StringTable.GetString(36681);
        }

        var vd = EcuProvider.Create(vin);
        return string.Format(StringTable.GetString(36440), vd.Summary);
    }

    bool DetectConflictingDevice(LogMessageHandler progressMessage,
                                 CancellationToken cancellationToken)
    {
        // The index -1 is passed with every stage message sent from this class.
        if (progressMessage != null)
            progressMessage(StringTable.GetString(36523), -1);

        // Failing here throws before the try block, so Lock is not called and the buffer is not
        // cleared.
        if (!VehicleInterface.SelectBank(500000))
            throw new Exception(StringTable.GetString(36605));

        try
        {
            VehicleInterface.Lock();

            if (!VehicleInterface.ConfigureTiming(false, 0x7FF, 0x7E0))
                throw new Exception(StringTable.GetString(36116));

            // Each TryReceive uses this retry count, and the loop makes up to 10 attempts.
            VehicleInterface.RetryCount = 1000;
            PacketHeader header;

            for (int tries = 0; tries < 10; tries++)
            {
                // Any packet received while listening counts as another device.
                if (VehicleInterface.TryReceive(out header))
                    return true;

                // Cancellation is only checked after a receive attempt has failed.
                if (cancellationToken.IsCancellationRequested)
                    throw new OperationCanceledException();
            }
        }
        finally
        {
            // Runs on every exit from the try block, including early return, cancellation and
            // exceptions.
            VehicleInterface.ClearBuffer();
        }

        // Reached only after all 10 receive attempts return nothing.
        return false;
    }

    string PopulateVin(LogMessageHandler progressMessage,
                       CancellationToken cancellationToken)
    {
        if (progressMessage != null)
            progressMessage(StringTable.GetString(36210), -1);

        var calibrationReader = new CalibrationReader(VehicleInterface);
        // The value returned here is used as the VIN by DetectWithCancellation.
        return calibrationReader.ReadCalibrationIdWithToken(cancellationToken);
    }
}
