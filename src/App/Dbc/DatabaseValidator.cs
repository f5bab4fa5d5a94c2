/*
 * Builds the list of errors, warnings and notes for a parsed network database by running a fixed
 * sequence of checks and appending each finding to one shared list. Stored normalization issues
 * come first, then summary, definition, signal-layout and ECU checks that do not depend on which
 * messages are selected for generation. ValidateDatabase then appends generation-scope and
 * identifier checks. Each check only appends to the list and never removes from it or stops the
 * others, so one problem can produce several entries. Error and Warning attach an optional hint to
 * each finding's text.
 */
using System.Text.RegularExpressions;
using App.Localization;
using Configuration;
using PrivoTro.Models;

namespace App.Dbc;

internal static partial class DatabaseValidator
{
    public static List<ConversionMessage> CollectDatabaseMessages(NetworkDatabase database)
    {
        // Normalization issues stored for this database come first, followed by the checks that do
        // not depend on generation.
        return MergeDatabaseMessages(database, IssueStorage.Load(database));
    }

    /// <summary>
    /// Callers that already hold normalization messages use this directly instead of loading them
    /// from storage; the passed messages keep their order at the head of the result.
    /// </summary>
    public static List<ConversionMessage> MergeDatabaseMessages(NetworkDatabase database, IEnumerable<ConversionMessage> normalizationMessages)
    {
        ArgumentNullException.ThrowIfNull(database);
        ArgumentNullException.ThrowIfNull(normalizationMessages);

        // The order of the Add calls fixes the order in which findings are reported: summary, then
        // definitions, signal layout and ECUs.
        var messages = new List<ConversionMessage>();
        messages.AddRange(normalizationMessages);
        AddSummaryMessages(database, messages);
        AddDefinitionValidationMessages(database, messages);
        AddSignalLayoutValidationMessages(database, messages);
        AddEcuValidationMessages(database, messages);
        return messages;
    }

    /// <summary>
    /// Runs every check from CollectDatabaseMessages, then adds the checks that depend on the
    /// IncludeInGeneration flags of messages and ECUs.
    /// </summary>
    public static List<ConversionMessage> ValidateDatabase(NetworkDatabase database)
    {
        var validationMessages = CollectDatabaseMessages(database);
        AddGenerationValidationMessages(database, validationMessages);
        AddIdentifierValidationMessages(database, validationMessages);
        return validationMessages;
    }

    /// <summary>
    /// Covers only messages and ECUs flagged for generation, so unchecked entries never trigger
    /// these findings.
    /// </summary>
    private static void AddGenerationValidationMessages(NetworkDatabase database, List<ConversionMessage> messages)
    {
        if (database.Messages.Count(message => message.IncludeInGeneration) == 0)
        {
            messages.Add(Error(
                "선택된 variation/edition에서 아카이브가 필요한 메시지가 하나도 없습니다.",
                "network, protocol 선택, 메시지 체크 상태를 확인하세요."));
            // With nothing selected, the later checks here would find nothing useful, so the
            // method stops after the single error.
            return;
        }

        // The note appears only when some messages are excluded, and it counts the messages that
        // classes are generated from.
        var excludedMessageCount = database.Messages.Count(message => !message.IncludeInGeneration);
        if (excludedMessageCount > 0)
        {
            messages.Add(new ConversionMessage(
                ConversionMessageLevel.Information,
                $"{database.Messages.Count(message => message.IncludeInGeneration)}개의 메시지에서 클래스를 생성합니다."));
        }

        // A selected message gets a warning when no signal names it as its message, comparing
        // names case-insensitively; signals are linked to messages only by this name match.
        foreach (var message in database.Messages.Where(message => message.IncludeInGeneration && !database.Signals.Any(signal =>
                     signal.MessageName.Equals(message.MessageName, StringComparison.OrdinalIgnoreCase))))
        {
            messages.Add(Warning(
                "생성 대상 메시지에서 신호가 하나도 없습니다." + message.MessageName,
                "메시지명(Message Name)으로 신호가 배정되었는지 확인하세요."));
        }

        var generatedEcus = database.Ecus.Where(ecu => ecu.IncludeInGeneration).ToList();
        // More than one selected ECU is an error; zero or one selected ECU passes this check.
        if (generatedEcus.Count > 1)
        {
            messages.Add(Error(
                "ECU Support Table 확장은 일차 지원 범위에서 제외됩니다. 현재 ECU: " + string.Join(", ", generatedEcus.Select(ecu => ecu.EcuName)),
                "단일 송신 ECU 또는 ECU를 지정하지 않은 DBC만 변환하세요."));
        }
    }

    private static void AddIdentifierValidationMessages(NetworkDatabase database, List<ConversionMessage> messages)
    {
        // Only selected messages need names that can become generated identifiers.
        foreach (var message in database.Messages.Where(message => message.IncludeInGeneration))
        {
            if (!IsValidIdentifier(message.MessageName))
            {
                messages.Add(Warning(
                    $"메시지 exportedMessageName이 유효하지 않습니다: {message.MessageName}",
                    "영문, 숫자, 언더스코어만 사용해 exportedMessageName을 직접 수정하세요."));
            }
        }

        // Signals are checked only when at least one selected message has a matching name, so
        // signals of unselected or unknown messages are skipped here.
        foreach (var signal in database.Signals.Where(signal => database.Messages.Any(message =>
                     message.IncludeInGeneration && message.MessageName.Equals(signal.MessageName, StringComparison.OrdinalIgnoreCase))))
        {
            if (!IsValidIdentifier(signal.SignalName))
            {
                messages.Add(Warning(
                    $"신호 exportedSignalName이 유효하지 않습니다: {signal.SignalName} ({signal.MessageName})",
                    "영문, 숫자, 언더스코어만 사용해 신호 이름(Signal)을 직접 수정하세요."));
            }
        }
    }

    private static void AddSummaryMessages(NetworkDatabase database, List<ConversionMessage> messages)
    {
        if (string.IsNullOrWhiteSpace(database.Network.NetworkName))
        {
            messages.Add(Warning(
                "네트워크 이름(Network Name)이 비어 있습니다.",
                "network 또는 입력 DBC의 BS_ 값을 확인하세요."));
        }

        if (database.Messages.Count == 0)
        {
            messages.Add(Warning(
                "변환할 메시지를 찾지 못했습니다.",
                "파일 경로, DBC 파일 형식, BO_ 항목을 확인하세요."));
        }

        // The missing-signal warning needs at least one message, so an empty database reports only
        // the missing-message warning above.
        if (database.Signals.Count == 0 && database.Messages.Count > 0)
        {
            messages.Add(Warning(
                "변환할 신호를 찾지 못했습니다.",
                "선택한 지원 형식과 DBC 파일의 SG_ 항목을 확인하세요."));
        }

        var hasCanFdMessages = database.Messages.Any(message => message.IsCanFd);
        // A CAN bus with no CAN-FD message gets an informational warning. The hint is empty, so
        // AppendHint leaves the text unchanged.
        if (database.Network.BusType.Equals("CAN", StringComparison.OrdinalIgnoreCase) && !hasCanFdMessages)
        {
            messages.Add(Warning(
                "pure CAN database입니다. CAN-FD 메시지가 없으므로 BRS/ESI는 false가 됩니다.",
                ""));
        }

        // A zero or negative data baudrate counts as missing once any message is CAN-FD.
        if (hasCanFdMessages && database.Network.DataBaudrate <= 0)
        {
            messages.Add(Warning(
                "CAN-FD 메시지가 있지만 data baudrate가 없습니다.",
                ""));
        }
    }

    private static void AddDefinitionValidationMessages(NetworkDatabase database, List<ConversionMessage> messages)
    {
        // Each message with CAN ID 0 gets its own error, whether or not other messages share that
        // ID.
        foreach (var message in database.Messages.Where(static message => message.CanId == 0))
        {
            messages.Add(Error(
                $"DBC 변환에서 CAN ID 0 메시지가 있습니다: {message.MessageName}",
                "Standard DBC의 CAN ID 0은 메시지 식별자로 중복할 수 없으므로 한 메시지만 남기고 제거하거나 임시 최대값 0x1FFFFFFF로 이동하세요."));
        }

        // ID 0 is excluded here because the loop above already reports it. Example: three messages
        // with ID 0x100 give one error that lists all three names.
        foreach (var duplicateIdGroup in database.Messages
            .Where(message => message.CanId != 0)
            .GroupBy(message => message.CanId)
            .Where(group => group.Count() > 1))
        {
            messages.Add(Error(
                $"DBC 변환에서 중복 CAN ID 0x{duplicateIdGroup.Key:X} 메시지가 있습니다. {string.Join(", ", duplicateIdGroup.Select(message => message.MessageName))}",
                "생성 대상 메시지를 각각 다른 CAN ID로 수정하세요."));
        }

        // Names are grouped case-insensitively, so "Speed" and "SPEED" count as duplicates. Blank
        // names are left out of the grouping.
        foreach (var duplicateNameGroup in database.Messages
            .Where(message => !string.IsNullOrWhiteSpace(message.MessageName))
            .GroupBy(message => message.MessageName, StringComparer.OrdinalIgnoreCase)
            .Where(group => group.Count() > 1))
        {
            messages.Add(Warning(
                $"메시지 exportedMessageName이 중복되었습니다: {duplicateNameGroup.Key}",
                "C++/Python generated 이름이 충돌하지 않도록 메시지 이름(Message)을 직접 입력하세요."));
        }

        // Per-message ID and DLC checks run for every message, selected or not.
        foreach (var message in database.Messages)
        {
            AddCanIdValidationMessages(message, messages);
            AddDlcValidationMessages(message, messages);
        }
    }

    private static void AddCanIdValidationMessages(MessageModel message, List<ConversionMessage> messages)
    {
        // 0x1FFFFFFF is the largest 29-bit value. Above it, the frame-format checks below are
        // skipped because the ID is already an error.
        if (message.CanId > 0x1FFFFFFF)
        {
            messages.Add(Error(
                $"메시지 CAN ID가 DBC 표준 최대값(0x1FFFFFFF)을 초과했습니다: {message.MessageName}, 현재 CAN ID=0x{message.CanId:X}.",
                "최대값 이하의 값을 사용하세요."));
            return;
        }

        var isExtendedFrame = message.FrameFormat.Equals(StringTable.ExtendedFrameFormat(), StringComparison.OrdinalIgnoreCase);
        // Example: an extended-format message with ID 0x123 warns and returns, while ID 0x800
        // passes.
        if (isExtendedFrame && message.CanId <= 0x7FF)
        {
            messages.Add(Warning(
                $"Extended 형식 메시지의 CAN ID가 11bit 범위에 있습니다: {message.MessageName}, 현재 CAN ID=0x{message.CanId:X}.",
                "Frame Format과 CAN ID를 직접 확인하세요."));
            return;
        }

        // A format equal to the unvalidated marker is exempt. Example: a standard message with ID
        // 0x800 warns because it is above 0x7FF.
        if (!isExtendedFrame
            && !message.FrameFormat.Equals(StringTable.UnvalidatedFrameFormat(), StringComparison.OrdinalIgnoreCase)
            && message.CanId > 0x7FF)
        {
            messages.Add(Warning(
                $"Standard 형식 메시지의 CAN ID가 11bit 범위(0x7FF)를 초과했습니다: {message.MessageName}, 현재 CAN ID=0x{message.CanId:X}.",
                "Frame Format과 CAN ID를 직접 확인하세요."));
        }
    }

    private static void AddDlcValidationMessages(MessageModel message, List<ConversionMessage> messages)
    {
        // A zero or negative DLC warns and returns, so the CAN-FD list check never sees 0 here.
        if (message.Dlc <= 0)
        {
            messages.Add(Warning(
                $"메시지 DLC가 비어 있습니다: {message.MessageName}",
                "DLC를 직접 입력하세요."));
            return;
        }

        // Messages in the unvalidated frame format skip the range checks below.
        if (message.FrameFormat.Equals(StringTable.UnvalidatedFrameFormat(), StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        if (message.IsCanFd)
        {
            // Example: a CAN-FD message with DLC 10 is an error because 10 is not in
            // AllowedCanFdDlcValues, while DLC 12 passes.
            if (!AllowedCanFdDlcValues.Contains(message.Dlc))
            {
                messages.Add(Error(
                    $"CAN-FD 메시지 DLC가 허용된 값이 아닙니다: {message.MessageName}, 현재 DLC={message.Dlc}.",
                    "0~8, 12, 16, 20, 24, 32, 48, 64 중 하나를 사용하세요."));
            }
        }
        else if (message.Dlc > 8)
        {
            messages.Add(Error(
                $"classic CAN 메시지이지만 DLC가 8보다 큽니다: {message.MessageName}, 현재 DLC={message.Dlc}.",
                "CAN-FD 여부는 자동 변경하지 않습니다."));
        }
    }

    private static void AddSignalLayoutValidationMessages(NetworkDatabase database, List<ConversionMessage> messages)
    {
        // Message names are collected case-insensitively so that signal references match the same
        // way as the other name comparisons in this class.
        var knownMessageNames = new HashSet<string>(
            database.Messages.Select(message => message.MessageName),
            StringComparer.OrdinalIgnoreCase);

        // A signal whose message name matches no message gets a warning, and the per-message loop
        // below never reaches it.
        foreach (var signal in database.Signals.Where(signal => !knownMessageNames.Contains(signal.MessageName)))
        {
            messages.Add(Warning(
                $"Signal Groups에서 존재하지 않는 Message를 참조합니다: {signal.SignalName} -> {signal.MessageName}",
                "Message Attributes의 Message 이름과 Signal Groups의 Message 이름을 맞추세요."));
        }

        foreach (var message in database.Messages)
        {
            // A negative DLC is clamped to 0. Example: DLC 8 gives 64 bits, and DLC 0 gives 0,
            // which turns off the bit-range check below.
            var maxBitLength = Math.Max(0, message.Dlc) * 8;
            var messageSignals = database.Signals.Where(signal =>
                signal.MessageName.Equals(message.MessageName, StringComparison.OrdinalIgnoreCase)).ToList();

            // Duplicate signal names are checked only within one message, case-insensitively. The
            // same name in two different messages is allowed.
            foreach (var duplicateSignalGroup in messageSignals
                .Where(signal => !string.IsNullOrWhiteSpace(signal.SignalName))
                .GroupBy(signal => signal.SignalName, StringComparer.OrdinalIgnoreCase)
                .Where(group => group.Count() > 1))
            {
                messages.Add(Warning(
                    $"메시지 내부 Signal Groups에서 중복 신호 이름입니다: {duplicateSignalGroup.Key} ({message.MessageName})",
                    "같은 메시지 내부에서 생성 Python 변수와 C++ 함수 이름이 겹치지 않게 신호 이름(Signal)을 직접 수정하세요."));
            }

            foreach (var signal in messageSignals)
            {
                // The length and start checks are exclusive, so a signal with a bad length is not
                // also checked for its start bit, bit range or constant values.
                if (signal.BitLength <= 0)
                {
                    messages.Add(Error(
                        $"금지된 Bit Length(=0)으로 설정된 신호가 있습니다: {signal.SignalName} ({message.MessageName})",
                        "Bit Length를 1 이상으로 입력하세요."));
                }
                else if (signal.StartBit < 0)
                {
                    messages.Add(Error(
                        $"금지된 Start Bit(=-1)으로 설정된 신호가 있습니다: {signal.SignalName} ({message.MessageName})",
                        "Start Bit를 0 이상으로 입력하세요."));
                }
                else
                {
                    // Example: with DLC 8 (64 bits), a signal at Start Bit 60 with Bit Length 8
                    // reaches 68 and warns.
                    if (maxBitLength > 0 && signal.StartBit + signal.BitLength > maxBitLength)
                    {
                        messages.Add(Warning(
                            $"신호가 메시지 bit 범위를 벗어납니다: {signal.SignalName} ({message.MessageName}) Start Bit={signal.StartBit}, Bit Length={signal.BitLength}, Message DLC={message.Dlc}.",
                            "Start Bit, Bit Length, DLC를 직접 확인하세요."));
                    }

                    // A zero factor and zero offset with neither minimum nor maximum set is
                    // flagged as a likely constant signal.
                    if (signal.Factor == 0 && signal.Offset == 0 && signal.Minimum == null && signal.Maximum == null)
                    {
                        messages.Add(Warning(
                            $"Constant 신호로 의심되는 항목이 있습니다: {signal.SignalName} ({message.MessageName})",
                            "Minimum, Maximum 값 또는 Factor 또는 Offset이 상수로 정의되어 있습니다."));
                    }
                }
            }

            // Each text returned by SignalLayoutHelper becomes an error with the same fixed hint.
            foreach (var layoutError in SignalLayoutHelper.ValidateMessageSignals(message, messageSignals))
            {
                messages.Add(Error(layoutError, "Signal Groups의 신호 배치를 직접 확인하세요."));
            }

            AddSignalOverlapValidationMessages(message, messageSignals, messages);
        }
    }

    /// <summary>
    /// Uses two separate checks: bit-range overlap for signals that IsMotorolaByteOrder accepts,
    /// and shared start bits for all other signals.
    /// </summary>
    private static void AddSignalOverlapValidationMessages(MessageModel message, List<SignalModel> signals, List<ConversionMessage> messages)
    {
        // Each range runs from StartBit to StartBit+BitLength-1, and ranges where End is less than
        // Start are dropped. Sorting by start lets each range be compared only with the range
        // before it.
        var bitRanges = signals
            .Where(IsMotorolaByteOrder)
            .Select(signal => (Name: signal.SignalName, Start: signal.StartBit, End: signal.StartBit + signal.BitLength - 1))
            .Where(range => range.End >= range.Start)
            .OrderBy(range => range.Start)
            .ToList();

        for (var index = 1; index < bitRanges.Count; index++)
        {
            var previous = bitRanges[index - 1];
            var current = bitRanges[index];
            // Example: A covering 0..7 and B covering 4..11 warn because 4 <= 7. Only neighbours
            // in start order are compared.
            if (current.Start <= previous.End)
            {
                messages.Add(Warning(
                    $"메시지 {message.MessageName}의 Signal Groups에서 신호 영역이 겹칩니다: {previous.Name}({previous.Start}~{previous.End}), {current.Name}({current.Start}~{current.End}).",
                    "겹치는 신호의 Start Bit와 Bit Length를 수정하세요."));
            }
        }

        var littleEndianStarts = signals
            .Where(IsLittleEndian)
            .Select(signal => (Name: signal.SignalName, Start: signal.StartBit))
            .ToList();
        // Fewer than two such signals cannot share a start bit, so the method returns early.
        if (littleEndianStarts.Count < 2)
        {
            return;
        }

        var orderedStarts = littleEndianStarts.OrderBy(entry => entry.Start).ToList();
        for (var index = 1; index < orderedStarts.Count; index++)
        {
            var previous = orderedStarts[index - 1];
            var current = orderedStarts[index];
            // After sorting, equal starts sit next to each other. Three signals at the same start
            // give two warnings, one for each adjacent pair.
            if (current.Start == previous.Start)
            {
                messages.Add(Warning(
                    $"메시지 {message.MessageName}에서 같은 Start Bit를 사용하는 신호가 있습니다: {previous.Name}, {current.Name} (Start Bit={current.Start}).",
                    "Start Bit를 각각 다르게 입력하세요."));
            }
        }
    }

    private static bool IsMotorolaByteOrder(SignalModel signal)
    {
        // The byte order matches either the name text, case-insensitively, or the code value
        // compared exactly.
        return signal.ByteOrder.Equals(StringTable.MotorolaByteOrder(), StringComparison.OrdinalIgnoreCase)
            || signal.ByteOrder == StringTable.MotorolaByteOrderCode();
    }

    private static bool IsLittleEndian(SignalModel signal)
    {
        // This is the exact negation of IsMotorolaByteOrder, so every signal is handled by exactly
        // one of the two checks in AddSignalOverlapValidationMessages.
        return !signal.ByteOrder.Equals(StringTable.MotorolaByteOrder(), StringComparison.OrdinalIgnoreCase)
            && signal.ByteOrder != StringTable.MotorolaByteOrderCode();
    }

    private static bool IsValidIdentifier(string name)
    {
        // Blank names are rejected before the regex runs. Example: "Speed_2" passes, while
        // "2Speed" and "Speed-2" fail.
        return !string.IsNullOrWhiteSpace(name) && IdentifierRegex().IsMatch(name);
    }

    private static void AddEcuValidationMessages(NetworkDatabase database, List<ConversionMessage> messages)
    {
        // Blank ECU names are ignored, and lookups are case-insensitive.
        var knownEcus = database.Ecus
            .Select(ecu => ecu.EcuName)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // With no named ECUs, one summary warning is added, but only when the database has
        // messages or signals. Every non-blank transmitter and receiver below then also warns,
        // because the set is empty.
        if (knownEcus.Count == 0)
        {
            if (database.Messages.Count > 0 || database.Signals.Count > 0)
            {
                messages.Add(Warning(
                    "ECU 정보가 없어 송신/수신 ECU를 자동 확장하지 못했습니다.",
                    "코드 생성에는 영향이 없지만 ECU 정보가 필요한 사용자 코드는 BU_ 항목을 확인하세요."));
            }
        }

        foreach (var message in database.Messages)
        {
            if (!string.IsNullOrWhiteSpace(message.TransmitterEcu) && !knownEcus.Contains(message.TransmitterEcu))
            {
                messages.Add(Warning(
                    $"메시지에 지정된 송신 ECU가 ECU 목록에 없습니다: {message.MessageName} -> {message.TransmitterEcu}",
                    "코드 생성에는 영향이 없지만 ECU 정보가 필요한 사용자 코드는 BU_ 항목을 확인하세요."));
            }
        }

        foreach (var signal in database.Signals)
        {
            // Receivers are a comma-separated list. Example: "A, ,B" is trimmed and empties are
            // dropped, leaving A and B to look up.
            foreach (var ecu in signal.ReceiverEcu.Split(',').Select(item => item.Trim()).Where(item => item.Length > 0).ToArray())
            {
                if (!string.IsNullOrWhiteSpace(ecu) && !knownEcus.Contains(ecu))
                {
                    messages.Add(Warning(
                        $"신호에 지정된 수신 ECU가 ECU 목록에 없습니다: {signal.SignalName} ({signal.MessageName}) -> {ecu}",
                        "코드 생성에는 영향이 없지만 ECU 정보가 필요한 사용자 코드는 SG_ 수신 ECU 항목을 확인하세요."));
                }
            }
        }
    }

    private static ConversionMessage Error(string message, string hint)
    {
        return new ConversionMessage(ConversionMessageLevel.Error, AppendHint(message, hint));
    }

    private static ConversionMessage Warning(string message, string hint)
    {
        return new ConversionMessage(ConversionMessageLevel.Warning, AppendHint(message, hint));
    }

    private static string AppendHint(string message, string hint)
    {
        // A blank hint leaves the message unchanged; otherwise the hint follows after a single
        // space.
        return string.IsNullOrWhiteSpace(hint) ? message : message + " " + hint;
    }

    /// <summary>
    /// Lists the DLC values that AddDlcValidationMessages accepts for CAN-FD messages.
    /// </summary>
    private static readonly int[] AllowedCanFdDlcValues = [0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64];

    /// <summary>
    /// Matches a letter or underscore followed by letters, digits or underscores, which is the form
    /// IsValidIdentifier requires for exported names.
    /// </summary>
    private static readonly Regex IdentifierRegexInstance = new(@"^[A-Za-z_][A-Za-z0-9_]*$", RegexOptions.CultureInvariant);

    private static Regex IdentifierRegex() => IdentifierRegexInstance;
}
