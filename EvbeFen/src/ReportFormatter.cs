using System.Collections.Generic;
using System.Text;

/// <summary>
/// Generation B's vehicle report (the twin of ReportBuilder): the vehicle, the reason, and per
/// module its protocol and what its ROM image header tells.
/// </summary>
internal static class ReportFormatter
{
    public static string BuildReport(EcuProfile vehicle, string reason, IReadOnlyDictionary<EcuDefinition, string> protocols, IReadOnlyDictionary<EcuDefinition, ImageDescriptor> records)
    {
        StringBuilder report = new StringBuilder();

        report.AppendLine("Vehicle: " + vehicle.ProfileTitle);
        report.AppendLine("Reason: " + (reason ?? "Unknown"));

        foreach (EcuDefinition module in vehicle.Modules)
        {
            report.AppendLine();
            report.AppendLine(module.EcuType.ToString().ToUpper());

            string protocol = null;
            protocols?.TryGetValue(module, out protocol);
            report.AppendLine("Protocol: " + (protocol ?? "Unknown"));

            ImageDescriptor record = null;
            records?.TryGetValue(module, out record);
            if (record?.Header != null)
            {
                report.AppendLine("Calibration: " + record.Header.Label);
                report.AppendLine("Date: " + record.Header.Timestamp.ToShortDateString());
                // X8 pads to eight upper-case hex digits, e.g. 0x1A2B becomes 00001A2B.
                report.AppendLine("ECU ID: " + record.Header.Checksum.ToString("X8"));
            }
        }

        return report.ToString();
    }
}
