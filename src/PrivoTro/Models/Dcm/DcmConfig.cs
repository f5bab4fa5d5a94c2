/*
 * Holds the editable settings of a Dcm layer: services with their sub-functions and session rules,
 * data and routine identifier entries, security levels, session flags and timing limits. DcmConfig
 * owns four BindingLists of these entry types. CreateDefault fills them with a fixed starter set
 * built by Defaults, and CloneConfig makes a deep copy by calling each entry's own clone method.
 * Validation is handed to DcmConfigValidator through ValidateConfig. Each entry type copies only
 * its own fields, so a copy can be edited without touching the original.
 */
using System.ComponentModel;
using App.Localization;
using PrivoTro.Models.Common;

namespace PrivoTro.Models.Dcm;

/// <summary>
/// A sub-function entry of a service, keyed by a one-byte Id. The parameterless constructor leaves
/// Name empty and Enabled true, which matches the property initializers; the other constructor sets
/// all three values.
/// </summary>
public sealed class DcmSubFunction
{
    public DcmSubFunction()
    {
    }

    public DcmSubFunction(byte id, string name, bool enabled = true)
    {
        Id = id;
        Name = name;
        Enabled = enabled;
    }

    public byte Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Returns a new instance with the same three values. Each value is a byte, bool or string, so
    /// the copy shares no mutable state with the original.
    /// </summary>
    public DcmSubFunction CloneSubFunction() => new(Id, Name, Enabled);
}

/// <summary>
/// One service entry keyed by its one-byte Sid. It has an allow flag for each of the three
/// sessions, a minimum security level (0 unless set) and its own list of sub-functions.
/// </summary>
public sealed class DcmService
{
    public byte Sid { get; set; }

    public string Name { get; set; } = string.Empty;

    public bool Enabled { get; set; } = true;

    public bool AllowedInDefault { get; set; } = true;

    public bool AllowedInProgramming { get; set; } = true;

    public bool AllowedInExtended { get; set; } = true;

    public int MinSecurityLevel { get; set; }

    public List<DcmSubFunction> SubFunctions { get; set; } = new();

    /// <summary>
    /// Copies the scalar settings and rebuilds SubFunctions by cloning each entry. Adding, removing
    /// or editing a sub-function in the copy therefore leaves the original's list untouched.
    /// </summary>
    public DcmService CloneService() => new()
    {
        Sid = Sid,
        Name = Name,
        Enabled = Enabled,
        AllowedInDefault = AllowedInDefault,
        AllowedInProgramming = AllowedInProgramming,
        AllowedInExtended = AllowedInExtended,
        MinSecurityLevel = MinSecurityLevel,
        SubFunctions = SubFunctions.Select(s => s.CloneSubFunction()).ToList()
    };
}

/// <summary>
/// Data identifier entry. Id is kept as text rather than a number, and a new entry starts readable
/// but not writable, with Length 1.
/// </summary>
public sealed class DcmDid
{
    public string Name { get; set; } = StringTable.emn();

    public string Id { get; set; } = StringTable.emo();

    public bool ReadEnabled { get; set; } = true;

    public bool WriteEnabled { get; set; }

    public int Length { get; set; } = 1;

    public DcmDidDataSource DataSource { get; set; }

    /// <summary>
    /// Field-by-field copy. Every member is a string, bool, int or the DataSource value, so no
    /// nested object is shared.
    /// </summary>
    public DcmDid CloneDid() => new()
    {
        Name = Name,
        Id = Id,
        ReadEnabled = ReadEnabled,
        WriteEnabled = WriteEnabled,
        Length = Length,
        DataSource = DataSource
    };
}

/// <summary>
/// Routine entry. By default only start is enabled, with request and response data lengths of zero.
/// Its default Id comes from the same StringTable entry as the DcmDid default.
/// </summary>
public sealed class DcmRid
{
    public string Name { get; set; } = StringTable.emp();

    public string Id { get; set; } = StringTable.emo();

    public bool StartEnabled { get; set; } = true;

    public bool StopEnabled { get; set; }

    public bool RequestResultsEnabled { get; set; }

    public int RequestDataLength { get; set; }

    public int ResponseDataLength { get; set; }

    public DcmRid CloneRid() => new()
    {
        Name = Name,
        Id = Id,
        StartEnabled = StartEnabled,
        StopEnabled = StopEnabled,
        RequestResultsEnabled = RequestResultsEnabled,
        RequestDataLength = RequestDataLength,
        ResponseDataLength = ResponseDataLength
    };
}

/// <summary>
/// Security level entry. It defaults to level 1 with 4-byte seed and key, 3 attempts and a DelayMs
/// of 2000.
/// </summary>
public sealed class DcmSecurityLevel
{
    public string Name { get; set; } = StringTable.emq();

    public int Level { get; set; } = 1;

    public int SeedSize { get; set; } = 4;

    public int KeySize { get; set; } = 4;

    public int MaxAttempts { get; set; } = 3;

    public int DelayMs { get; set; } = 2000;

    public DcmSecurityLevel CloneSecurityLevel() => new()
    {
        Name = Name,
        Level = Level,
        SeedSize = SeedSize,
        KeySize = KeySize,
        MaxAttempts = MaxAttempts,
        DelayMs = DelayMs
    };
}

/// <summary>
/// Root of the settings. It holds session flags, timing limits in milliseconds, the seed/key
/// algorithm choice and its byte constant, and four editable lists.
/// </summary>
public sealed class DcmConfig
{
    public bool ProgrammingSessionEnabled { get; set; } = true;

    public bool ExtendedSessionEnabled { get; set; } = true;

    public int S3TimeoutMs { get; set; } = 5000;

    public int P2ServerMaxMs { get; set; } = 50;

    public int P2StarServerMaxMs { get; set; } = 5000;

    public DcmSeedKeyAlgorithm SeedKeyAlgorithm { get; set; } = DcmSeedKeyAlgorithm.XorThenAdd;

    public byte SeedKeyConstant { get; set; } = 0x5A;

    /// <summary>
    /// The lists are get-only, so callers fill them with Add instead of replacing them. The same
    /// BindingList instance, and its ListChanged event, stays in place for the object's lifetime.
    /// </summary>
    public BindingList<DcmService> Services { get; } = new();

    public BindingList<DcmDid> Dids { get; } = new();

    public BindingList<DcmRid> Rids { get; } = new();

    public BindingList<DcmSecurityLevel> SecurityLevels { get; } = new();

    /// <summary>
    /// Adds the fourteen services from Defaults, then four DIDs, three RIDs and one security level.
    /// Each call returns a new config, since Defaults and the initializers build new objects.
    /// </summary>
    public static DcmConfig CreateDefault()
    {
        DcmConfig config = new();

        foreach (DcmService s in Defaults())
        {
            config.Services.Add(s);
        }

        // The first and fourth entries end up both readable and writable, because ReadEnabled
        // defaults to true. The middle two are read-only because WriteEnabled defaults to false.
        config.Dids.Add(new DcmDid { Name = StringTable.edh(), Id = StringTable.emr(), ReadEnabled = true, WriteEnabled = true });
        config.Dids.Add(new DcmDid { Name = StringTable.ems(), Id = StringTable.ekx(), ReadEnabled = true });
        config.Dids.Add(new DcmDid { Name = StringTable.emt(), Id = StringTable.emu(), ReadEnabled = true });
        config.Dids.Add(new DcmDid { Name = StringTable.emv(), Id = StringTable.emw(), WriteEnabled = true });

        // Each routine can start and request results, and StopEnabled stays false.
        config.Rids.Add(new DcmRid { Name = StringTable.emx(), Id = StringTable.emy(), StartEnabled = true, RequestResultsEnabled = true });
        config.Rids.Add(new DcmRid { Name = StringTable.emz(), Id = StringTable.ena(), StartEnabled = true, RequestResultsEnabled = true });
        config.Rids.Add(new DcmRid { Name = StringTable.enb(), Id = StringTable.enc(), StartEnabled = true, RequestResultsEnabled = true });

        // These explicit values equal the DcmSecurityLevel defaults, so only Name differs from a
        // bare new instance.
        config.SecurityLevels.Add(new DcmSecurityLevel { Name = StringTable.end(), Level = 1, SeedSize = 4, KeySize = 4, MaxAttempts = 3, DelayMs = 2000 });

        return config;
    }

    /// <summary>
    /// Deep copy: scalars are assigned and every list element is cloned through its own clone
    /// method.
    /// </summary>
    public DcmConfig CloneConfig()
    {
        // The lists cannot go in the initializer because they have no setter, so they are filled
        // by the loops below.
        DcmConfig copy = new()
        {
            ProgrammingSessionEnabled = ProgrammingSessionEnabled,
            ExtendedSessionEnabled = ExtendedSessionEnabled,
            S3TimeoutMs = S3TimeoutMs,
            P2ServerMaxMs = P2ServerMaxMs,
            P2StarServerMaxMs = P2StarServerMaxMs,
            SeedKeyAlgorithm = SeedKeyAlgorithm,
            SeedKeyConstant = SeedKeyConstant
        };

        // Elements are cloned rather than added by reference, so edits to the copy's entries do
        // not appear in this config.
        foreach (DcmService s in Services)
        {
            copy.Services.Add(s.CloneService());
        }

        foreach (DcmDid d in Dids)
        {
            copy.Dids.Add(d.CloneDid());
        }

        foreach (DcmRid rid in Rids)
        {
            copy.Rids.Add(rid.CloneRid());
        }

        foreach (DcmSecurityLevel l in SecurityLevels)
        {
            copy.SecurityLevels.Add(l.CloneSecurityLevel());
        }

        return copy;
    }

    /// <summary>
    /// Creates a fresh DcmConfigValidator on each call and returns its result unchanged.
    /// </summary>
    public ConfigValidation ValidateConfig() => new DcmConfigValidator().Validate(this);

    /// <summary>
    /// Builds the fourteen services in ascending Sid order. Each call creates new objects, so two
    /// configs made by CreateDefault never share entries.
    /// </summary>
    private static IEnumerable<DcmService> Defaults()
    {
        // Services without explicit flags stay allowed in all three sessions at security level 0.
        // Sid 0x2E is barred from the default session. Sids 0x34, 0x36 and 0x37 are allowed only
        // in the programming session. All four of these need security level 1.
        return
        [
            new DcmService { Sid = 0x10, Name = StringTable.ene(), SubFunctions =
            [
                new DcmSubFunction(0x01, StringTable.enf(), true),
                new DcmSubFunction(0x02, StringTable.eng(), true),
                new DcmSubFunction(0x03, StringTable.enh(), true)
            ] },
            new DcmService { Sid = 0x11, Name = StringTable.eni(), SubFunctions =
            [
                new DcmSubFunction(0x01, StringTable.enj(), true),
                new DcmSubFunction(0x02, StringTable.enk(), true),
                new DcmSubFunction(0x03, StringTable.enl(), true)
            ] },
            new DcmService { Sid = 0x14, Name = StringTable.enm(), SubFunctions = [] },
            new DcmService { Sid = 0x19, Name = StringTable.enn(), SubFunctions =
            [
                new DcmSubFunction(0x01, StringTable.eno(), true),
                new DcmSubFunction(0x02, StringTable.enp(), true),
                new DcmSubFunction(0x0A, StringTable.enq(), true)
            ] },
            new DcmService { Sid = 0x22, Name = StringTable.enr(), SubFunctions = [] },
            new DcmService { Sid = 0x27, Name = StringTable.ens(), MinSecurityLevel = 0, SubFunctions = [] },
            new DcmService { Sid = 0x28, Name = StringTable.ent(), SubFunctions =
            [
                new DcmSubFunction(0x00, StringTable.enu(), true),
                new DcmSubFunction(0x03, StringTable.env(), true)
            ] },
            new DcmService { Sid = 0x2E, Name = StringTable.enw(), AllowedInDefault = false, MinSecurityLevel = 1, SubFunctions = [] },
            new DcmService { Sid = 0x31, Name = StringTable.enx(), SubFunctions =
            [
                new DcmSubFunction(0x01, StringTable.eny(), true),
                new DcmSubFunction(0x02, StringTable.enz(), true),
                new DcmSubFunction(0x03, StringTable.eoa(), true)
            ] },
            new DcmService { Sid = 0x34, Name = StringTable.eob(), AllowedInDefault = false, AllowedInExtended = false, MinSecurityLevel = 1, SubFunctions = [] },
            new DcmService { Sid = 0x36, Name = StringTable.eoc(), AllowedInDefault = false, AllowedInExtended = false, MinSecurityLevel = 1, SubFunctions = [] },
            new DcmService { Sid = 0x37, Name = StringTable.eod(), AllowedInDefault = false, AllowedInExtended = false, MinSecurityLevel = 1, SubFunctions = [] },
            new DcmService { Sid = 0x3E, Name = StringTable.eoe(), SubFunctions = [new DcmSubFunction(0x00, StringTable.eof(), true)] },
            new DcmService { Sid = 0x85, Name = StringTable.eog(), SubFunctions =
            [
                new DcmSubFunction(0x01, StringTable.eoh(), true),
                new DcmSubFunction(0x02, StringTable.eoi(), true)
            ] }
        ];
    }
}
