/*
 * Reads trouble codes from the ECUs listed by the base class's data source, runs per-ECU follow-up
 * procedures, and turns codes into text. The constructor builds one code table per readable ECU in
 * the provider, and DescribeCode later looks descriptions up in it. LoadAsync runs the data
 * source's options once and then reads each entry, giving one LoadResult per entry in the same
 * order. UnloadAsync takes those results, runs a procedure for eligible ECUs and writes each
 * outcome back onto the same result objects.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


internal class TroubleCodeService : BaseService
{
    /// <summary>
    /// Holds entries only for ECUs that support reading; ECUs that can only clear have no table.
    /// </summary>
    private readonly Dictionary<EcuInfo2, KeyValueStoreBase> codeTables;

    public TroubleCodeService(IEcuSession session, EcuProvider provider) : base(session,
                                                                                  provider)
    {
        codeTables = new Dictionary<EcuInfo2, KeyValueStoreBase>();
        foreach (EcuInfo2 ecu in provider.Entries)
        {
            if (!ecu.SupportsRead)
            {
                continue;
            }
            // A readable ECU without a table type aborts construction of the whole service.
            if (ecu.CodeTableType == null)
            {
                throw new ArgumentException(StringTable.GetString(44105));
            }
            // The type needs a public parameterless constructor and must derive from
            // KeyValueStoreBase, or creation or the cast throws.
            codeTables[ecu] = (KeyValueStoreBase)Activator.CreateInstance(ecu.CodeTableType);
        }
    }

    public async Task<LoadResult[]> LoadAsync()
    {
        // Runs the blocking ECU reads on the thread pool, so the caller's thread stays free.
        return await Task.Run(LoadAll);
    }

    private LoadResult ReadEcu(EcuInfo2 ecu)
    {
        if (!ecu.SupportsRead && !ecu.SupportsClear)
        {
            throw new System.Exception(StringTable.GetString(44214));
        }

        ProtocolHandler2 handler = CreateRequest(ecu, ReadContext.Diagnostic);
        // Opening happens before the try, so an exception here escapes ReadEcu and LoadAll and
        // ends the whole load.
        OpenConnection(ecu, handler);
        try
        {
            EcuClient client = new EcuClient(handler, ecu);
            if (ecu.SupportsRead)
            {
                try
                {
                    var codes = client.ReadEcuData();
                    return new LoadResult
                    {
                        Descriptor = ecu,
                        Status = LoadStatus.Loaded,
                        Dtcs = codes
                    };
                }
                catch (CodeReadException)
                {
                    // A CodeReadException maps to Failed and any other exception to Error; only a
                    // Failed result is skipped later by UnloadAsync.
                    return new LoadResult
                    {
                        Descriptor = ecu,
                        Status = LoadStatus.Failed
                    };
                }
                catch (System.Exception)
                {
                    return new LoadResult
                    {
                        Descriptor = ecu,
                        Status = LoadStatus.Error
                    };
                }
            }
            else
            {
                // A clear-only ECU is only probed for a session; None marks it reachable, and Dtcs
                // stays null.
                bool entered = client.TryEnterSession();
                return new LoadResult
                {
                    Descriptor = ecu,
                    Status = entered ? LoadStatus.None : LoadStatus.Failed
                };
            }
        }
        finally
        {
            CloseConnection(ecu, handler);
        }
    }

    private void ExecuteProcedure(EcuInfo2 ecu)
    {
        // A procedure type takes precedence and runs without opening a connection here.
        if (ecu.ProcedureType != null)
        {
            Type procedureType = ecu.ProcedureType;
            ProcedureBase procedure = (ProcedureBase)Activator.CreateInstance(procedureType, VehicleInterface);
            procedure.Execute();
            return;
        }

        ProtocolHandler2 handler = CreateRequest(ecu, ReadContext.Standard);
        OpenConnection(ecu, handler);
        try
        {
            EcuClient client = new EcuClient(handler, ecu);
            client.RunActuatorTest();
        }
        finally
        {
            CloseConnection(ecu, handler);
        }
    }

    public async Task UnloadAsync(LoadResult[] results)
    {
        await Task.Run(() =>
        {
            if (DataSource.Options != null)
            {
                DataSource.Options.Run(VehicleInterface);
            }
            Type itemType = DataSource.ItemType;
            // A data-source-wide procedure replaces the per-ECU loop, so every Outcome keeps its
            // default, Unloaded.
            if (itemType != null)
            {
                ProcedureBase procedure = (ProcedureBase)Activator.CreateInstance(itemType, VehicleInterface);
                procedure.Execute();
                return;
            }
            foreach (var result in results)
            {
                // Loaded, Error and None results all qualify, e.g. an ECU whose read raised Error
                // is still processed.
                if (result.Descriptor.SupportsClear && result.Status != LoadStatus.Failed)
                {
                    try
                    {
                        ExecuteProcedure(result.Descriptor);
                        result.Outcome = UnloadResult.Unloaded;
                    }
                    catch
                    {
                        // A failure on one ECU is recorded and the loop goes on to the next.
                        result.Outcome = UnloadResult.Faulted;
                    }
                }
            }
        });
        // The returned task completes only two seconds after the work ends.
        await Task.Delay(2000);
    }

    public string DescribeCode(EcuInfo2 ecu, TroubleCode code)
    {
        KeyValueStoreBase table;
        // A clear-only ECU has no table, so asking about it throws.
        if (!codeTables.TryGetValue(ecu, out table))
        {
            throw new ArgumentException(StringTable.GetString(37659),
                                        StringTable.GetString(37749));
        }
        string codeText = code.ToString();
        string description = table.GetValueOrEmpty(codeText);
        if (description == "")
        {
            if (code.Suffix.HasValue)
            {
                // The fallback drops the last three characters, e.g. a 9-character text is retried
                // with its first 6.
                description = table.GetValueOrEmpty(codeText.Substring(0, codeText.Length - 3));
            }
        }
        return description;
    }

    public static bool AnyDiagnostics(LoadResult[] results)
    {
        foreach (var result in results)
        {
            // Status is checked first because Dtcs is only set on Loaded results; a Loaded result
            // with an empty array does not count.
            if (result.Status == LoadStatus.Loaded)
            {
                if (result.Dtcs.Length != 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private LoadResult[] LoadAll()
    {
        EcuInfo2[] entries = DataSource.Entries;
        // Results are index-aligned with entries; an exception from any entry discards the partial
        // array.
        LoadResult[] results = new LoadResult[entries.Length];
        if (DataSource.Options != null)
        {
            DataSource.Options.Run(VehicleInterface);
        }
        for (int index = 0; index < entries.Length; index++)
        {
            results[index] = ReadEcu(entries[index]);
        }
        return results;
    }


    /// <summary>
    /// Filled by ReadEcu, with Outcome written later by UnloadAsync on the same instance.
    /// </summary>
    public class LoadResult
    {
        private EcuInfo2 descriptor;
        private LoadStatus status;
        private UnloadResult outcome;

        public EcuInfo2 Descriptor
        {
            get => descriptor;
            set => descriptor = value;
        }

        public LoadStatus Status
        {
            get => status;
            set => status = value;
        }

        public UnloadResult Outcome
        {
            get => outcome;
            set => outcome = value;
        }

        public TroubleCode[] Dtcs;
    }

    public enum LoadStatus
    {
        None = 0,
        Loaded = 1,
        Failed = 2,
        Error = 3
    }

    public enum UnloadResult
    {
        /// <summary>
        /// Being 0, this is also the value of any result that UnloadAsync never touched.
        /// </summary>
        Unloaded = 0,
        Faulted = 1
    }
}
