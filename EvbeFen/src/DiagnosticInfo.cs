/// <summary>
/// What an ECU programming step reports for diagnostics (EcuSessionBase.LogDiagnostic); SettingsManager
/// sends it on as an event.
/// </summary>
internal class DiagnosticInfo
{
    public string Author { get; set; }

    public string Password { get; set; }

    public int? TimeoutSeconds { get; set; }

    public bool IsEnabled { get; set; }

    public string Host { get; set; }

    public string UserName { get; set; }

    public string Comment { get; set; }

    public string Title { get; set; }
}
