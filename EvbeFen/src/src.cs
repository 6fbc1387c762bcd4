/// <summary>
/// Fourteen EcuProfile subclasses each supply a name, title and code by passing a fixed integer to
/// ResourceText.GetString inside a getter, so the lookup is repeated on every read and nothing is
/// cached in these classes. None of them declares a field; they differ in which ids they use and,
/// for a few, in what else they override. Iota, Nu and Xi each pass one newly built module to the
/// inherited AddModule in their constructor. Mu is the only one that replaces ConfigType, returning
/// typeof(StandardProtocolHandler).
/// </summary>
internal class CommandTableAlpha : EcuProfile {
    public override string ProfileName {
        get {
            return ResourceText.GetString(18008);
        }
    }
    public override string ProfileTitle {
        get {
            return ResourceText.GetString(17993);
        }
    }
    public override string ProfileCode {
        get {
            return ResourceText.GetString(17988);
        }
    }
}
/// <summary>
/// Same three-override shape as Alpha; to change a displayed string, change the id passed here
/// rather than adding logic to the class.
/// </summary>
internal class CommandTableBeta : EcuProfile {
    public override string ProfileName {
        get {
            return ResourceText.GetString(17980);
        }
    }
    public override string ProfileTitle {
        get {
            return ResourceText.GetString(17965);
        }
    }
    public override string ProfileCode {
        get {
            return ResourceText.GetString(17936);
        }
    }
}
internal class CommandTableGamma : EcuProfile {
    public override string ProfileName {
        get {
            return ResourceText.GetString(17933);
        }
    }
    public override string ProfileTitle {
        get {
            return ResourceText.GetString(18426);
        }
    }
    public override string ProfileCode {
        get {
            return ResourceText.GetString(18386);
        }
    }
}
internal class CommandTableDelta : EcuProfile {
    public override string ProfileName {
        get {
            return ResourceText.GetString(18383);
        }
    }
    public override string ProfileTitle {
        get {
            return ResourceText.GetString(18364);
        }
    }
    public override string ProfileCode {
        get {
            return ResourceText.GetString(18339);
        }
    }
}
internal class CommandTableEpsilon : EcuProfile {
    public override string ProfileName {
        get {
            return ResourceText.GetString(18332);
        }
    }
    public override string ProfileTitle {
        get {
            return ResourceText.GetString(18317);
        }
    }
    public override string ProfileCode {
        get {
            return ResourceText.GetString(18288);
        }
    }
}
/// <summary>
/// Zeta has no constructor, so, like every table here except Iota, Nu and Xi, it registers no
/// modules.
/// </summary>
internal class CommandTableZeta : EcuProfile {
    public override string ProfileName {
        get {
            return ResourceText.GetString(18285);
        }
    }
    public override string ProfileTitle {
        get {
            return ResourceText.GetString(18267);
        }
    }
    public override string ProfileCode {
        get {
            return ResourceText.GetString(18254);
        }
    }
}
internal class CommandTableEta : EcuProfile {
    public override string ProfileName {
        get {
            return ResourceText.GetString(18235);
        }
    }
    public override string ProfileTitle {
        get {
            return ResourceText.GetString(18222);
        }
    }
    public override string ProfileCode {
        get {
            return ResourceText.GetString(18187);
        }
    }
}
internal class CommandTableTheta : EcuProfile {
    public override string ProfileName {
        get {
            return ResourceText.GetString(18180);
        }
    }
    public override string ProfileTitle {
        get {
            return ResourceText.GetString(17643);
        }
    }
    public override string ProfileCode {
        get {
            return ResourceText.GetString(17620);
        }
    }
}
/// <summary>
/// Iota is the first table here that adds more than strings: its constructor registers a module.
/// </summary>
internal class CommandTableIota : EcuProfile {
    public override string ProfileName {
        get {
            return ResourceText.GetString(17601);
        }
    }
    public override string ProfileTitle {
        get {
            return ResourceText.GetString(17594);
        }
    }
    public override string ProfileCode {
        get {
            return ResourceText.GetString(17590);
        }
    }
    /// <summary>
    /// The EcuProfile base constructor finishes before this body runs, so AddModule acts on an
    /// initialized base. A new DrabetixEcmSecondary is created per call, so two Iota instances
    /// never share one module object.
    /// </summary>
    public CommandTableIota() {
        AddModule(new DrabetixEcmSecondary());
    }
}
internal class CommandTableKappa : EcuProfile {
    public override string ProfileName {
        get {
            return ResourceText.GetString(17570);
        }
    }
    public override string ProfileTitle {
        get {
            return ResourceText.GetString(17553);
        }
    }
    public override string ProfileCode {
        get {
            return ResourceText.GetString(17536);
        }
    }
}
internal class CommandTableLambda : EcuProfile {
    public override string ProfileName {
        get {
            return ResourceText.GetString(17532);
        }
    }
    public override string ProfileTitle {
        get {
            return ResourceText.GetString(17517);
        }
    }
    public override string ProfileCode {
        get {
            return ResourceText.GetString(17502);
        }
    }
}
/// <summary>
/// Mu adds no module but is the only table that overrides ConfigType.
/// </summary>
internal class CommandTableMu : EcuProfile {
    public override string ProfileName {
        get {
            return ResourceText.GetString(17484);
        }
    }
    public override string ProfileTitle {
        get {
            return ResourceText.GetString(17467);
        }
    }
    public override string ProfileCode {
        get {
            return ResourceText.GetString(17449);
        }
    }
    /// <summary>
    /// Returns a Type rather than an instance, so any StandardProtocolHandler object has to be
    /// created by whatever code reads this property; every other table keeps the EcuProfile
    /// implementation of ConfigType.
    /// </summary>
    public override System.Type ConfigType {
        get {
            return typeof(StandardProtocolHandler);
        }
    }
}
internal class CommandTableNu : EcuProfile {
    public override string ProfileName {
        get {
            return ResourceText.GetString(17447);
        }
    }
    public override string ProfileTitle {
        get {
            return ResourceText.GetString(17424);
        }
    }
    public override string ProfileCode {
        get {
            return ResourceText.GetString(17420);
        }
    }
    /// <summary>
    /// Same pattern as Iota, with a fresh SsmEcuProfile built for each Nu instance; the object
    /// passed to AddModule is itself named as a profile type, so read AddModule's parameter type
    /// before replacing it.
    /// </summary>
    public CommandTableNu() {
        AddModule(new SsmEcuProfile());
    }
}
internal class CommandTableXi : EcuProfile {
    public override string ProfileName {
        get {
            return ResourceText.GetString(17413);
        }
    }
    public override string ProfileTitle {
        get {
            return ResourceText.GetString(17916);
        }
    }
    public override string ProfileCode {
        get {
            return ResourceText.GetString(17910);
        }
    }
    /// <summary>
    /// Xi registers an SsmEcm, created anew for each Xi instance, so module state is not shared
    /// with other Xi instances through this constructor.
    /// </summary>
    public CommandTableXi() {
        AddModule(new SsmEcm());
    }
}
