using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvbeFen.App;

internal abstract partial class VehicleSessionBase<TSettings> where TSettings : SettingsBase
{
    internal async Task<bool> CheckPasscodeAsync()
    {
        bool flag;
        var validator = new PasscodeValidator();
        validator.Owner = this;
        // Only keys starting with the resource prefix need a passcode check; every other key is
        // accepted without one.
        if (!ActiveKey.StartsWith(ResourceText.GetString(9024), StringComparison.Ordinal))
        {
            flag = true;
        }
        else
        {
            // The validator reads through the active session, so a session that is not an
            // IFileStore cannot be checked and is an error rather than a pass.
            validator.Scanner = ActiveSession as IFileStore;
            if (validator.Scanner == null)
            {
                throw new Exception(ResourceText.GetString(9021));
            }
            // Validation runs on a worker thread so the caller's thread is not blocked.
            flag = await Task.Run(new Func<bool>(validator.IsPasscodeAccepted));
        }

        return flag;
    }
    
    internal async Task<ConnectionOptions> GetVehicleStateAsync()
    {
        return await Task.Run(new Func<ConnectionOptions>(BuildSnapshot));
    }
    
    private async Task SetActiveProfileAsync(string name, StatusHandler notify)
    {
        if (name == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(8983));
        }
        bool flag = Enumerable.Contains<string>(AvailableModes, name);
        if (!flag)
        {
            // A name outside AvailableModes is still accepted if it equals this one resource name.
            if (name != ResourceText.GetString(8961))
            {
                throw new ArgumentException(ResourceText.GetString(8437), ResourceText.GetString(8983));
            }
        }
        this.EnsureInitialised();
        this.Catalog = EcuProfile.Create(name);
        this.IsInitialized = true;
        if (notify != null)
        {
            notify(ResourceText.GetString(8409), -1, false);
        }
        // Each load step logs its own failure and the profile switch continues, so a failed
        // request does not stop indexing.
        try
        {
            await Task.Run(new Action(ReadInterfaceInfo));
        }
        catch (Exception value)
        {
            Trace.TraceError(ResourceText.GetString(8397) + value.Message);
        }
        
        try
        {
            await Task.Run(new Action(ReadCalibrationIds));
        }
        catch (Exception value2)
        {
            Trace.TraceError(ResourceText.GetString(8368) + value2.Message);
        }
        // Records and the active record are reset after loading, so nothing from the previous
        // profile survives the switch.
        this.Records = new Dictionary<EcuDefinition, ImageDescriptor>();
        this.ActiveRecord = ImageDescriptor.Empty;
        Trace.TraceInformation(ResourceText.GetString(8344) + this.Catalog.ProfileTitle);
    }
    
    public async Task<bool> CheckForUpdateAsync(CancellationToken cancellationToken)
    {
        bool result;
        // The flag blocks overlapping update checks; a second call while one runs throws instead
        // of waiting.
        if (this.isLoaded)
        {
            throw new InvalidOperationException(ResourceText.GetString(8324));
        }
        this.isLoaded = true;
        try
        {
            var flag = await this.resourceKey.SyncAsync(cancellationToken);
            // The timestamp is saved only when the check returns; a thrown check leaves the last
            // recorded update unchanged.
            this.Settings.LastResourceUpdate = DateTime.Now;
            this.Settings.Save();
            result = (flag);
        }
        finally
        {
            this.isLoaded = false;
        }
        return result;
    }
    
    public async Task CheckForUpdateAndLogAsync()
    {
        try
        {
            Trace.TraceInformation(ResourceText.GetString(8283));
            bool flag = await this.CheckForUpdateAsync(CancellationToken.None);
            if (flag)
            {
                Trace.TraceInformation(ResourceText.GetString(8254));
            }
            else
            {
                Trace.TraceInformation(ResourceText.GetString(8226));
            }
        }
        catch (Exception value)
        {
            Trace.TraceError(ResourceText.GetString(8215) + value.Message);
        }
    }
}
