/*
 * Connection helpers for a device session. They pick a connection mode from the device path and
 * wrap reads of the current handle so that failures surface as connection-lost errors. They
 * recover either by reconnecting or by restarting. In both cases the shared connectionMode field
 * decides whether the handle is rebuilt through CloseHandle and LoadAll or acted on in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EvbeFen.WebApi.LansavexUpdateDownloader;

internal partial class ConnectFileService
{
    private static string GetVersionForType(IEnumerable<LansavexVersionInfo> versions, string typeName)
    {
        // Matches is passed as the First predicate, so First throws InvalidOperationException when
        // no version matches.
        var filter = new VersionFilterClosure();
        filter.TypeName = typeName;
        return versions.First(filter.Matches).Version;
    }

    private static string get_guid(string fileName)
    {
        // Example: "fw_1234_x.bin" splits to ["fw", "1234", "x"] and "1234" is returned; a name
        // with no underscore throws.
        var parts = Path.GetFileNameWithoutExtension(fileName).Split('_');
        if (parts.Length < 2)
        {
            throw new Exception(ResourceText.GetString(32664));
        }
        return parts[1];
    }

    private ConnectionMode GetConnectionMode(string path)
    {
        // Prefixes are matched ordinally. For serial paths, IsDirty chooses Finished over
        // Downloading, and any other prefix is unsupported.
        if (path.StartsWith("/dev/ttyS", StringComparison.Ordinal))
        {
            if (IsDirty)
            {
                return ConnectionMode.Finished;
            }
            return ConnectionMode.Downloading;
        }
        if (path.StartsWith("/dev/ttyHwUSB", StringComparison.Ordinal))
        {
            return ConnectionMode.Idle;
        }
        throw new NotSupportedException(ResourceText.GetString(32608));
    }

    private void EnsureReadable()
    {
        if (!currentHandle.CanRead())
        {
            ValidateSession();
        }
    }

    private string GetEcuNameOrThrow()
    {
        try
        {
            return currentHandle.GetEcuName();
        }
        catch
        {
            // A failure of any type is reported as this lost-connection message.
            throw new Exception("Connection with UPA lost (Bluetooth)");
        }
    }

    private byte ReceiveByteOrThrow()
    {
        try
        {
            return currentHandle.ReceiveByte();
        }
        catch
        {
            throw new Exception("Connection with UPA lost");
        }
    }

    private void Reconnect()
    {
        // A handle that is still readable is left alone.
        if (currentHandle.CanRead())
        {
            return;
        }

        ValidateSession();
        currentHandle.Reinitialize();

        // Idle mode rebuilds the handle through CloseHandle and LoadAll after a 2 s pause; other
        // modes only wait 1 s for the reinitialized handle.
        if (connectionMode == ConnectionMode.Idle)
        {
            CloseHandle();
            Thread.Sleep(2000);
            LoadAll();
        }
        else
        {
            Thread.Sleep(1000);
        }

        // The handle must be readable after recovery, or the reconnect counts as failed.
        if (!currentHandle.CanRead())
        {
            throw new Exception("Failed to reconnect to UPA");
        }
    }

    private void Restart()
    {
        // Idle mode calibrates and then reloads the handle, while other modes reboot over the
        // existing handle and wait 2 s.
        if (connectionMode == ConnectionMode.Idle)
        {
            currentHandle.Calibrate();
            CloseHandle();
            Thread.Sleep(2000);
            LoadAll();
            return;
        }

        currentHandle.Reboot();
        Thread.Sleep(2000);
    }
}
