/*
 * Checks each module's model on its own, without any page. Every CreateDefault configuration must
 * validate with no errors, and one targeted edit must then produce an error finding for a named
 * parameter.
 */
using PrivoTro.Models.BswM;
using PrivoTro.Models.Common;
using PrivoTro.Models.EcuM;
using PrivoTro.Models.Lin;
using PrivoTro.Models.Nm;
using PrivoTro.Models.NvM;

namespace PrivoTro.Tests;

public class ModuleValidationTests
{
    /// <summary>
    /// Only Error severity on that exact parameter counts; a warning on the same parameter leaves
    /// this false.
    /// </summary>
    private static bool HasError(ConfigValidation validation, string parameter) =>
        validation.Findings.Any(f => f.Severity == ConfigValidationSeverity.Error && f.Parameter == parameter);

    [Fact]
    public void Lin_default_is_valid_and_a_signal_past_its_frame_is_an_error()
    {
        var network = LinNetwork.CreateDefault();
        Assert.False(network.Validate().HasErrors);

        // The first signal at offset 4 no longer fits the first frame once that frame is one byte
        // long.
        network.Frames[0].LengthBytes = 1;
        network.Signals[0].Offset = 4;

        Assert.True(HasError(network.Validate(), C.ValidateLinSignalOffset));
    }

    [Fact]
    public void NvM_default_is_valid_and_two_blocks_with_one_identifier_are_an_error()
    {
        var config = NvMConfig.CreateDefault();
        Assert.False(config.Validate().HasErrors);

        // The second block's name differs only in case, so the identifier check must ignore case.
        config.Blocks.Add(new NvMBlock { Name = config.Blocks[0].Name.ToLowerInvariant() });

        Assert.True(HasError(config.Validate(), "NvM_BlockName"));
    }

    [Fact]
    public void Nm_default_is_valid_and_a_duplicate_channel_id_is_an_error()
    {
        var config = NmConfig.CreateDefault();
        Assert.False(config.Validate().HasErrors);

        // The Id is copied explicitly, so the clash does not depend on what a new channel's Id
        // defaults to.
        config.Channels.Add(new NmChannel { Name = "Second", Id = config.Channels[0].Id });

        Assert.True(HasError(config.Validate(), "Nm_ChannelId"));
    }

    [Fact]
    public void BswM_default_is_valid_and_a_rule_naming_an_unknown_action_list_is_an_error()
    {
        var config = BswMConfig.CreateDefault();
        Assert.False(config.Validate().HasErrors);

        config.Rules[0].TrueActionList = "ActionList_Missing";

        Assert.True(HasError(config.Validate(), "BswM_RuleActionListMissing"));
    }

    [Fact]
    public void EcuM_default_is_valid_and_post_run_without_run_is_an_error()
    {
        var config = EcuMConfig.CreateDefault();
        Assert.False(config.Validate().HasErrors);

        // A post-run state is only allowed while the run state is enabled.
        config.RunStateEnabled = false;
        config.PostRunStateEnabled = true;

        Assert.True(HasError(config.Validate(), C.ValidateEcuMPostRunState));
    }
}
