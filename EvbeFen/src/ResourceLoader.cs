/*
 * Reads records from each module of a profile and then runs follow-up service work on the modules
 * that allow it. The constructor builds one configuration per flash-capable module, which
 * ResolveName later uses to turn a trouble code into text. LoadAll walks Descriptor.Modules in
 * order, opening a session with each module's default layout, probing, reading and closing it, and
 * returns one LoadResult per module. ProcessAllAsync takes those results and either hands control
 * to a configured handler type or reruns each eligible module with its fallback layout.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

internal class ResourceLoader : Activatable
{
    /// <summary>
    /// Only modules with SupportsFlash get an entry, so ResolveName throws for any other module.
    /// </summary>
    private Dictionary<EcuDefinition, ConfigurationBase> configurations;

    public enum LoadStatus
    {
        Pending,
        Loaded,
        Missing,
        Failed
    }

    public class LoadResult
    {
        private EcuDefinition entry;
        private LoadStatus status;
        public DiagnosticTroubleCode[] Chunks;

        public EcuDefinition Entry {get => entry; set => entry = value; }
        public LoadStatus Status {get => status; set => status = value; }
    }

    public ResourceLoader(
        IEcuConnection connection,
        EcuProfile profile
    ) : base(connection, profile)
    {
        EcuDefinition[] modules;
        int index;
        EcuDefinition module;

        configurations = new Dictionary<EcuDefinition, ConfigurationBase>();

        modules = profile.Modules;

        for (index = 0; index < modules.Length; index++)
        {
            module = modules[index];
            if (!module.SupportsFlash)
                continue;

            // Keyed by module object, so a module listed twice keeps only the configuration
            // created last.
            configurations[module] = ConfigurationBase.CreateByTypeName(module.DefaultLabel);
        }
    }

    public async Task<LoadResult[]> LoadAllAsync() => await Task.Run(
        () => LoadAll()
    );

    ResourceLoader.LoadResult LoadEntry(
        EcuDefinition definition
    ) {
        ProtocolSession session;

        EcuDataReader2 reader;
        DiagnosticTroubleCode[] codes;

        // LoadAll does not catch this, so one such module stops the loading of every module after
        // it.
        if (!definition.SupportsFlash && !definition.SupportsDataRead)
            throw new Exception(ResourceText.GetString(25784));

        session = CreateSession(definition, definition.DefaultMemoryLayout);

        ExecuteProbe(definition, session);
        
        try
        {
            reader = new EcuDataReader2(
                session,
                definition
            );
            // A read failure becomes a status instead of an exception: MissingDataException gives
            // Missing, anything else gives Failed, and Chunks stays null in both cases.
            if (definition.SupportsFlash)
            {
                try
                {
                    codes = reader.ReadRecords();
                    return new LoadResult
                    {
                        Entry = definition,
                        Status = LoadStatus.Loaded,
                        Chunks = codes
                    };
                }
                catch ( MissingDataException )
                {
                    return new LoadResult
                    {
                        Entry = definition,
                        Status = LoadStatus.Missing
                    };
                }
                catch
                {
                    return new LoadResult
                    {
                        Entry = definition,
                        Status = LoadStatus.Failed
                    };
                }
            }

            // Read-only modules are not read here; they are marked Pending when CheckStatus
            // succeeds and Missing otherwise, again with null Chunks.
            return new LoadResult
            {
                Entry = definition,
                Status = (reader.CheckStatus()) ? LoadStatus.Pending : LoadStatus.Missing
            };
        }
        finally
        {
            // Runs on every exit from the try, including the returns above, after their result has
            // been built.
            ExecuteFinally(definition, session);
        }
    }

    void ProcessEntry(
        EcuDefinition definition
    ) {
        // Unlike LoadEntry, this uses the fallback layout, so the same module may be reached over
        // a different transport.
        ProtocolSession session = CreateSession(definition, definition.FallbackMemoryLayout);
        ExecuteProbe(definition, session);
        try
        {
            EcuDataReader2 reader = new EcuDataReader2(
                session,
                definition
            );
            reader.RunService();
        }
        finally
        {
            ExecuteFinally(definition, session);
        }
    }

    public async Task ProcessAllAsync(
        LoadResult[] results
    ) {
        await Task.Run(
            () => {
                // When a handler type is configured, it runs with Context instead, and the results
                // passed in are ignored.
                Type handlerType = Descriptor.ConfigType;
                if (handlerType != null)
                {
                    ((ProtocolHandlerBase2)Activator.CreateInstance(handlerType, Context)).Run();
                    return;
                }

                // Pending, Loaded and Failed entries are all processed if readable. An exception
                // from ProcessEntry ends the loop and faults the task.
                foreach (var result in results)
                    if
                    (
                        result.Entry.SupportsDataRead &&
                        result.Status != LoadStatus.Missing
                    )
                        ProcessEntry(
                            result.Entry
                        );
            }
        );
        // The two-second wait follows either branch before the task completes.
        await Task.Delay(2000);
    }

    public async Task ProcessEntryAsync(
        EcuDefinition definition
    ) => await Task.Run(
        () => ProcessEntry(
            definition
        )
    );

    ProtocolSession CreateSession(
        EcuDefinition definition,
        TransferOptions options
    ) {
        ProtocolSession session = null;

        // Non-null options give a ChannelTransport sized by MaxBufferSize. Otherwise
        // ConnectionSettings give an EcuSession at BaudRate. With neither, the result is null and
        // the exception below names the module.
        session = 
        options != null
        ? new ChannelTransport(
            Context,
            definition.MaxBufferSize,
            options
        )
        : definition.ConnectionSettings != null
        ? new EcuSession(
            Context,
            definition.BaudRate,
            definition.ConnectionSettings
        )
        : null;

        if (session == null)
            throw new Exception(
                string.Format(
                    ResourceText.GetString(25744),
                    definition.ShortName
                )
            );

        return session;
    }

    public string ResolveName(
        EcuDefinition definition,
        DiagnosticTroubleCode code
    ) {
        ConfigurationBase configuration;
        string key, name;

        if (!configurations.TryGetValue(definition, out configuration))
            throw new ArgumentException(ResourceText.GetString(25708), ResourceText.GetString(25678));

        key = code.ToString();
        name = configuration.GetValueOrEmpty(key);
        // Fallback lookup: when the full key has no entry and the code has a FailureType, the key
        // minus its last three characters is tried, so an eight-character key retries with its
        // first five. The result is empty when both lookups miss.
        if (name == "" && code.FailureType != null)
            name = configuration.GetValueOrEmpty(
                key.Substring(0, key.Length - 3)
            );

        return name;
    }

    private ResourceLoader.LoadResult[] LoadAll() {
        ResourceLoader.LoadResult[] results;
        int index;

        EcuDefinition[] modules;

        modules = Descriptor.Modules;
        // Each result has the same index as its module in Descriptor.Modules.
        results = new LoadResult[modules.Length];
        for (index = 0; index < modules.Length; index++)
            results[index] = LoadEntry(
                modules[index]
            );

        return results;
    }

    public static bool HasFailures (
        LoadResult[] results
    ) {
        ResourceLoader.LoadResult result;
        int index;

        ResourceLoader.LoadResult[] items;

        items = results;
        for (index = 0; index < items.Length; index++)
        {
            result = items[index];
            // The status is checked first because only Loaded results carry a Chunks array. The
            // method returns true at the first Loaded result with at least one record, and false
            // otherwise, including for an empty array.
            if (result.Status != ResourceLoader.LoadStatus.Loaded)
                continue;

            if (result.Chunks.Length == 0)
                continue;

            return true;
        }

        return false;
    }
}
