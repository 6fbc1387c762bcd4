using System;
using System.Collections.Generic;
using EvbeFen;

/// <summary>
/// The ECU profile base class.
/// </summary>
internal abstract class EcuProfile
{
    /// <summary>
    ///  The modules of the profile.
    /// </summary>
    private List<EcuDefinition> supportedConfigs;

    /// <summary>
    /// Initialises a new instance of the <see cref="EcuProfile" /> class.
    /// </summary>
    protected EcuProfile()
    {
        // The list is created here, before any derived constructor runs its AddModule calls, so it
        // is never null when those calls happen.
        this.supportedConfigs = new List<EcuDefinition>();
    }

    /// <summary>
    /// Gets the name of the profile.
    /// </summary>
    public abstract string ProfileName { get; }

    /// <summary>
    /// Gets the title of the profile.
    /// </summary>
    public abstract string ProfileTitle { get; }

    /// <summary>
    /// Gets the code of the profile.
    /// </summary>
    public abstract string ProfileCode { get; }

    /// <summary>
    /// Gets the modules of the profile.
    /// </summary>
    public EcuDefinition[] Modules => this.supportedConfigs.ToArray();

    /// <summary>
    /// Gets the ECM module.
    /// </summary>
    public EcuDefinition Ecm => this.FindModule(EcuType.Ecm);

    /// <summary>
    /// Gets the TCM module.
    /// </summary>
    public EcuDefinition Tcm => this.FindModule(EcuType.Tcm);

    /// <summary>
    /// Gets the configuration type.
    /// </summary>
    public virtual Type ConfigType => null;

    /// <summary>
    /// Gets a value indicating whether the profile is read-only.
    /// </summary>
    public virtual bool IsReadOnly => false;

    /// <summary>
    /// Gets a value indicating whether the profile's licence is missing. Nothing in the code grants
    /// a licence, so every profile stays locked.
    /// </summary>
    public bool IsLocked => true;

    /// <summary>
    /// Attempts to find a module by the ECU type.
    /// </summary>
    /// <param name="type">The ECU type.</param>
    /// <returns>Returns the module if found; otherwise null.</returns>
    public EcuDefinition FindModule(EcuType type)
    {
        // The scan follows insertion order and returns the first match, so if two modules share an
        // EcuType, the one added earlier wins for Ecm, Tcm and FindModule.
        foreach (var item in this.supportedConfigs)
        {
            if (item.EcuType == type)
            {
                return item;
            }
        }

        // Null, not an exception, means the profile has no module of that type; Ecm and Tcm pass
        // this through to their callers.
        return null;
    }

    /// <summary>
    /// Adds a module to the profile.
    /// </summary>
    /// <param name="ecuConfig">The ECU module.</param>
    protected void AddModule(EcuDefinition ecuConfig)
    {
        // Duplicates and null are not rejected. A null entry would make FindModule throw when it
        // reads EcuType.
        this.supportedConfigs.Add(ecuConfig);
    }

    /// <summary>
    /// Creates a profile by its name.
    /// </summary>
    /// <param name="ecuName">The name of the profile.</param>
    /// <returns>Returns the profile.</returns>
    public static EcuProfile Create(string ecuName)
    {
        // A null name fails fast here instead of being handed on to the registry lookup.
        if (ecuName == null)
        {
            throw new ArgumentNullException(nameof(ecuName));
        }

        return EcuProfileRegistry.CreateByName(ecuName);
    }

    /// <summary>
    /// Gets the names of all the registered profiles.
    /// </summary>
    /// <returns>Returns the profile names.</returns>
    public static string[] GetNames()
    {
        return EcuProfileRegistry.GetRegisteredNames();
    }
}
