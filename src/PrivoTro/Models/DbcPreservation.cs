namespace PrivoTro.Models;

/// <summary>
/// What an imported DBC file holds beyond the model, kept so that exporting writes it back: raw
/// line blocks, which win over the generated sections, and the parsed entries of the sections that
/// the model has no place for.
/// </summary>
public sealed class DbcPreservation
{
    /// <summary>The imported file's line ending; null when the file had none.</summary>
    public string? NewLine { get; set; }

    /// <summary>The lines before the node line.</summary>
    public List<string> HeaderLines { get; } = new();

    /// <summary>The node line as read.</summary>
    public string? BuLine { get; set; }

    /// <summary>The lines between the node line and the first frame.</summary>
    public List<string> PreFrameLines { get; } = new();

    /// <summary>The lines after the last frame.</summary>
    public List<string> PostFrameLines { get; } = new();

    public bool HasPostFrameLines => PostFrameLines.Count > 0;

    public List<DbcNamedValueTableEntry> NamedValueTables { get; } = new();

    public List<DbcAttributeDefinitionEntry> AttributeDefinitions { get; } = new();

    /// <summary>Default values by attribute name.</summary>
    public Dictionary<string, string> AttributeDefaults { get; } = new();

    public Dictionary<string, string> RelationAttributeDefaults { get; } = new();

    public List<DbcSgMulValEntry> SgMulValEntries { get; } = new();

    public List<DbcEnvironmentVariableEntry> EnvironmentVariables { get; } = new();

    public List<DbcSignalGroupEntry> SignalGroups { get; } = new();

    public List<DbcRelationAttributeEntry> RelationAttributes { get; } = new();

    /// <summary>A deep copy: no list, dictionary or entry is shared with this capsule.</summary>
    public DbcPreservation Clone()
    {
        DbcPreservation copy = new() { NewLine = NewLine, BuLine = BuLine };
        copy.HeaderLines.AddRange(HeaderLines);
        copy.PreFrameLines.AddRange(PreFrameLines);
        copy.PostFrameLines.AddRange(PostFrameLines);
        copy.NamedValueTables.AddRange(NamedValueTables.Select(static e => e.Clone()));
        copy.AttributeDefinitions.AddRange(AttributeDefinitions.Select(static e => e.Clone()));
        foreach (KeyValuePair<string, string> pair in AttributeDefaults)
            copy.AttributeDefaults[pair.Key] = pair.Value;
        foreach (KeyValuePair<string, string> pair in RelationAttributeDefaults)
            copy.RelationAttributeDefaults[pair.Key] = pair.Value;
        copy.SgMulValEntries.AddRange(SgMulValEntries.Select(static e => e.Clone()));
        copy.EnvironmentVariables.AddRange(EnvironmentVariables.Select(static e => e.Clone()));
        copy.SignalGroups.AddRange(SignalGroups.Select(static e => e.Clone()));
        copy.RelationAttributes.AddRange(RelationAttributes.Select(static e => e.Clone()));
        return copy;
    }
}

/// <summary>A named value table (VAL_TABLE_).</summary>
public sealed class DbcNamedValueTableEntry
{
    public string Name { get; set; } = string.Empty;

    public Dictionary<int, string> Choices { get; set; } = new();

    public DbcNamedValueTableEntry Clone()
    {
        DbcNamedValueTableEntry copy = (DbcNamedValueTableEntry)MemberwiseClone();
        copy.Choices = new Dictionary<int, string>(Choices);
        return copy;
    }
}

/// <summary>An attribute definition (BA_DEF_, or BA_DEF_REL_ when <see cref="IsRelation"/>).</summary>
public sealed class DbcAttributeDefinitionEntry
{
    public bool IsRelation { get; set; }

    /// <summary>The relation's object kind (BU_SG_REL_, BU_BO_REL_, BU_EV_REL_) when <see cref="IsRelation"/>.</summary>
    public string RelationKind { get; set; } = string.Empty;

    /// <summary>The object kind (BU_, BO_, SG_, EV_); empty for a network attribute.</summary>
    public string TargetKind { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string TypeName { get; set; } = string.Empty;

    public List<string> EnumLabels { get; set; } = new();

    /// <summary>The lower bound as written in the file; null when the type has none.</summary>
    public string? Minimum { get; set; }

    public string? Maximum { get; set; }

    public DbcAttributeDefinitionEntry Clone()
    {
        DbcAttributeDefinitionEntry copy = (DbcAttributeDefinitionEntry)MemberwiseClone();
        copy.EnumLabels = EnumLabels.ToList();
        return copy;
    }
}

/// <summary>An extended multiplexing entry (SG_MUL_VAL_).</summary>
public sealed class DbcSgMulValEntry
{
    public uint RawMessageId { get; set; }

    public string SignalName { get; set; } = string.Empty;

    public string MultiplexerSignal { get; set; } = string.Empty;

    public List<int> MultiplexerIds { get; set; } = new();

    public DbcSgMulValEntry Clone()
    {
        DbcSgMulValEntry copy = (DbcSgMulValEntry)MemberwiseClone();
        copy.MultiplexerIds = MultiplexerIds.ToList();
        return copy;
    }
}

/// <summary>An environment variable (EV_) with its comment.</summary>
public sealed class DbcEnvironmentVariableEntry
{
    public string Name { get; set; } = string.Empty;

    /// <summary>0 integer, 1 float, 2 string.</summary>
    public int EnvType { get; set; }

    public double Minimum { get; set; }

    public double Maximum { get; set; }

    public string Unit { get; set; } = string.Empty;

    public double InitialValue { get; set; }

    public uint EnvId { get; set; }

    public string AccessType { get; set; } = string.Empty;

    public string AccessNode { get; set; } = string.Empty;

    public string? Comment { get; set; }

    public DbcEnvironmentVariableEntry Clone() => (DbcEnvironmentVariableEntry)MemberwiseClone();
}

/// <summary>A signal group (SIG_GROUP_).</summary>
public sealed class DbcSignalGroupEntry
{
    public uint RawMessageId { get; set; }

    public string GroupName { get; set; } = string.Empty;

    public int Repetitions { get; set; }

    public List<string> SignalNames { get; set; } = new();

    public DbcSignalGroupEntry Clone()
    {
        DbcSignalGroupEntry copy = (DbcSignalGroupEntry)MemberwiseClone();
        copy.SignalNames = SignalNames.ToList();
        return copy;
    }
}

/// <summary>A relation attribute value (BA_REL_) for a node and a message, or a node and a signal.</summary>
public sealed class DbcRelationAttributeEntry
{
    public string AttributeName { get; set; } = string.Empty;

    /// <summary>True for a node-message relation, false for a node-signal relation.</summary>
    public bool IsMessageRelation { get; set; }

    public string NodeName { get; set; } = string.Empty;

    public uint RawMessageId { get; set; }

    public string SignalName { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;

    public DbcRelationAttributeEntry Clone() => (DbcRelationAttributeEntry)MemberwiseClone();
}
