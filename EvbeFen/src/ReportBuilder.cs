using EvbeFen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal static class ReportBuilder
{

    /// <summary>
    /// Lists only selected entries; a missing protocol or test result still yields a section, with
    /// a placeholder or blank profile.
    /// </summary>
    public static string BuildReport(EcuProvider vehicle, string reason, IReadOnlyDictionary<EcuInfo2, string> protocols, IReadOnlyDictionary<EcuInfo2, DeviceProfile> ecuTestResults)
    {
        string protocol = null;
        StringBuilder report = new StringBuilder();

        report.AppendLine("Vehicle: " + vehicle.Summary);
        report.AppendLine("Reason: " + (reason ?? StringTable.GetString(128229)));

        foreach (EcuInfo2 selectedProtocol in vehicle.Entries.Where(selected => selected.IsSelected))
        {
            report.AppendLine();
            report.AppendLine(selectedProtocol.TargetEcuType.ToString().ToUpper());

            // TryGetValue resets protocol to null on a miss, so a previous entry's protocol never
            // leaks into this one.
            protocols.TryGetValue(selectedProtocol, out protocol);
            report.AppendLine("Protocol: " + (protocol ?? StringTable.GetString(128229)));

            if (!ecuTestResults.TryGetValue(selectedProtocol, out DeviceProfile testResults))
            {
                testResults = DeviceProfile.Blank;
            }

            if (testResults.Key != null)
            {
                report.AppendLine(StringTable.GetString(129826) + testResults.Key.Date.ToShortDateString());
                // X8 pads to eight upper-case hex digits, e.g. 0x1A2B becomes 00001A2B.
                report.AppendLine("ECU ID: " + testResults.Key.EcuId.ToString("X8"));
            }

            report.AppendLine("Unlocked: " + (testResults.Enabled ? "Yes" : "No"));

            if (testResults.Enabled)
            {
                // A zero flag value is shown as no code rather than as 0.
                report.AppendLine("Unlock code: " + (testResults.Flags != 0 ? testResults.Flags.ToString() : "No code provided"));

                if (selectedProtocol.TargetEcuType == default(EcuType))
                {
                    report.AppendLine("Bypass enabled: " + (testResults.HasCapabilities ? StringTable.GetString(130044) : StringTable.GetString(130047)));
                }

                if (testResults.Payload != null)
                {
                    // Hex without separators, e.g. bytes 0x0A,0xFF print as 0AFF.
                    report.AppendLine("Seed: " + BitConverter.ToString(testResults.Payload).Replace("-", ""));
                }
            }
        }

        return report.ToString();
    }
}
