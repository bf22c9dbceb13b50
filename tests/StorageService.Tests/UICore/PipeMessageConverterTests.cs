/*
 * Each test runs JSON through one options object carrying PipeMessageConverter and checks how the
 * envelope's action selects the type of its detail. Reading covers an object detail, an array
 * detail, JSON nested inside a string, a missing or unknown detail and the two failing inputs;
 * writing covers the envelope with and without a detail.
 */
using System.Text.Json;
using StorageService.UICore.Comm;
using StorageService.UICore.Models;

namespace StorageService.Tests.UICore;

public class PipeMessageConverterTests
{
    private static readonly JsonSerializerOptions Options = new() { Converters = { new PipeMessageConverter() } };

    private static PipeMessageModel Read(string json) => JsonSerializer.Deserialize<PipeMessageModel>(json, Options)!;

    [Fact]
    public void An_object_detail_becomes_the_model_of_its_action()
    {
        // The "login" action maps its detail to AccountDataModel, matched here by PascalCase
        // property names.
        var account = Assert.IsType<AccountDataModel>(Read("""{"action":"login","detail":{"Email":"a@b.test","DriveLetter":"N"}}""").Detail);

        Assert.Equal(("a@b.test", "N"), (account.Email, account.DriveLetter));
    }

    [Fact]
    public void A_list_detail_becomes_a_list_of_the_model()
    {
        var logins = Assert.IsType<List<LoginData>>(Read("""{"action":"getLogInList","detail":[{"ClientKey":"k1","IP":"h","DateTime":"d"}]}""").Detail);

        Assert.Equal("k1", Assert.Single(logins).ClientKey);
    }

    [Fact]
    public void A_detail_of_json_in_a_string_is_parsed_again()
    {
        // The detail is a JSON string, escaped quotes included, which the converter parses a
        // second time into the list.
        var pairs = Assert.IsType<List<Sync11Model>>(Read("""{"action":"getSyncItems","detail":"[{\"cloudSyncPath\":\"/Docs\",\"valid\":true}]"}""").Detail);

        Assert.Equal(("/Docs", true), (Assert.Single(pairs).cloudSyncPath, pairs[0].valid));
    }

    [Fact]
    public void A_message_without_detail_or_of_an_unknown_action_keeps_its_action_and_no_detail()
    {
        var logout = Read("""{"action":"logout"}""");
        // This detail is dropped even though it is present, because the action names no model.
        var unknown = Read("""{"action":"notYetKnown","detail":{"Email":"a@b.test"}}""");

        Assert.Equal(("logout", null), (logout.Action, logout.Detail));
        Assert.Equal(("notYetKnown", null), (unknown.Action, unknown.Detail));
    }

    [Fact]
    public void Reading_fails_without_action_or_without_the_detail_a_typed_action_needs()
    {
        Assert.Throws<KeyNotFoundException>(() => Read("""{"detail":{"Email":"a@b.test"}}"""));
        // "login" names a model, so a missing detail fails just as a missing action does.
        Assert.Throws<KeyNotFoundException>(() => Read("""{"action":"login"}"""));
    }

    [Fact]
    public void Writing_gives_the_envelope_and_leaves_out_a_missing_detail()
    {
        // Keys are written lowercase as "action" and "detail", while the detail keeps its model's
        // property names; a null detail is left out entirely.
        Assert.Equal("""{"action":"notifyLoginStatus","detail":{"IsLogin":true}}""",
            JsonSerializer.Serialize(new PipeMessageModel { Action = "notifyLoginStatus", Detail = new LoginStatus { IsLogin = true } }, Options));
        Assert.Equal("""{"action":"getFaqLinks"}""", JsonSerializer.Serialize(new PipeMessageModel { Action = "getFaqLinks" }, Options));
    }
}
