using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ink.Runtime;
using Xunit;

// The engine stand-in is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds the example's scene and types lines into its handler, as a player would.
public class JobTests
{
    /// <summary>
    /// Static, so a test can read the output of calls it makes after Run returns.
    /// </summary>
    static StringWriter output;

    static string[] Run(params string[] lines)
    {
        Console.SetOut(output = new StringWriter());
        Host.Build();
        foreach (string line in lines) Host.Handle(line);
        return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void StorySearchShowsKnotsRankedByScorePlusPriority()
    {
        // Each line is a result row's Title and Body joined by " | ".
        Assert.Equal(new[] {
            "Elle Lo's laptop is still warm. | The last message was never sent.",
            "Amari calls the apartment twice. | Nobody picks up." }, Run("search Apartment"));
    }

    [Fact]
    public void StorySearchNotices()
    {
        // A broad query gives five rows and a sixth line, a notice that there are too many
        // results.
        string[] many = Run("search phone");
        Assert.Equal(6, many.Length);
        Assert.StartsWith("<b>There are too many results", many[5]);
        Assert.StartsWith("<b>Your search term is too short.", Run("search   ab  ").Single());
        Assert.StartsWith("<b>Nothing found.", Run("search ab cd").Single());
        // A misspelt query still puts the tunnel row first.
        Assert.StartsWith("The tunnel lights flicker", Run("search tunnle")[0]);
    }

    [Fact]
    public void StoryTagWordsScoreByDistance()
    {
        var story = new Story(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "StoryCorpus.json")));
        float Score(string query) => StorySearch.Search(story, query).Single(r => r.snippet.knotID == "car_radio").score;
        // An exact word scores 2 and a word that is one letter off scores 1; "kadio" matches
        // nothing in any knot.
        Assert.Equal(2, Score("radio"));
        Assert.Equal(1, Score("radix"));
        Assert.Equal(1, Score("cat"));
        Assert.Empty(StorySearch.Search(story, "kadio"));
    }

    [Fact]
    public void SnippetSearchRanksAndHighlights()
    {
        Assert.Equal(new[] {
            "82: The car stalls at the mouth of the <color=\"green\">tunnel</color>.",
            "23: Harry keeps the receipt from the <color=\"green\">tunnel</color> toll booth." }, Run("snippets Snippets.txt tunnel"));
    }

    [Fact]
    public void SnippetScoresByDistanceTagsAndPriority()
    {
        // Five snippets come from the braces. "cat" is exact and scores 20; "car" and the "tunnle"
        // to "tunnel" near-misses score 10. "bat" and "ca" are left out of the results.
        SearchResult[] results = TextSnippetSearch.Search("cat tunnle", TextSnippetSearch.BreakApartScript("{car}{cat}{bat}{ca}{tunnel}"));
        Assert.Equal(new Dictionary<string, float> { ["cat"] = 20, ["car"] = 10, ["tunnel"] = 10 },
            results.ToDictionary(r => r.snippet.body, r => r.score));
        Assert.Equal("<color=\"green\">cat</color>", results.Single(r => r.snippet.body == "cat").highlightedBody);
        // An exact match is highlighted in green and a near-miss in a lighter green.
        Assert.Equal("<color=#88ff88>car</color>", results.Single(r => r.snippet.body == "car").highlightedBody);
        // A tag counts three times a body word; the priority is added for each scoring word.
        Assert.Equal(110, TextSnippetSearch.Search("cat tunnel", TextSnippetSearch.BreakApartScript("{*cat* tunnel}[priority:5]"))[0].score);
    }

    [Fact]
    public void KnotDumpLogsKnotsThenSomething()
    {
        // The knot names come first in order, then the lines the script's parse prints.
        Assert.Equal(new[] { "car_ride", "tunnel_stop", "corridor_door", "corridor_witness", "apartment_desk", "apartment_call",
            "car_radio", "Something", "Something moves in the dark of the tunnel.", "Then the phone rings." }, Run("knots StoryCorpus.json"));
    }

    [Fact]
    public void SaidLinesBecomeBubblesOfTheirSpeaker()
    {
        // The inline {w=1} and {b} markup is gone from the bubble but the space before it stays,
        // and the typing box is empty after each Say.
        Assert.Equal(new[] { "history:", "  GrosvenorBubble(Clone): Wait here ", "  HarryBubble(Clone): On my way", "typing box: \"\"" },
            Run("say Det. Grosvenor: Wait{w=1} here {b}", "say Harry: On my way")[^4..]);
    }

    [Fact]
    public void AuxiliarySpeakerIsNotShownAndClearEmptiesHistory()
    {
        // Narrator has a character but no bubble, so its line gives an error message, and the
        // history after it is empty.
        string[] lines = Run("say Narrator: Rain again.", "say Amari: Hello?", "clear");
        Assert.Contains("Bad character name", lines[1]);
        Assert.Equal(new[] { "history:", "typing box: \"\"" }, lines[3..5]);
        Assert.Equal(new[] { "history:", "  AmariBubble(Clone): Hello?", "typing box: \"\"", "history:" }, lines[^4..]);
        // Narration has no character: it is not shown, and the typing box is still emptied.
        Assert.Equal(new[] { "history:", "typing box: \"\"" }, Run("say Rain again.")[^2..]);
    }

    [Fact]
    public void TransitionsSwapTheAdditiveScenes()
    {
        // Going to the tunnel twice lists the same scenes, and the active scene stays FungusScene
        // throughout.
        const string tunnel = "scenes: FungusScene, SoundScene, InCar, Tunnel; active: FungusScene";
        Assert.Equal(new[] { tunnel, tunnel,
            "scenes: FungusScene, SoundScene, Corridor (TJ); active: FungusScene",
            "scenes: FungusScene, SoundScene, ZenLoApt_Blockout_V3; active: FungusScene" }, Run("go tunnel", "go tunnel", "go hallway", "go apartment"));
    }

    [Fact]
    public void FetchStoresTaggedObjectsOnceTheirScenesLoad()
    {
        string[] none = { "grosvenorAnim: none", "nacirAnim: none", "ActiveCameraAnim: none", "carObj: none" };
        string[] found = { "grosvenorAnim: Grosvenor", "nacirAnim: Nacir", "ActiveCameraAnim: CameraStateDriver", "carObj: Car" };
        string[] lines = Run("fetch", "go tunnel", "fetch", "go hallway", "fetch");
        Assert.Equal(none, lines[0..4]);
        Assert.Equal(found, lines[5..9]);
        Assert.Equal(found, lines[10..14]);
    }

    [Fact]
    public void BusActionsStopPauseAndResume()
    {
        // A bus stop stops every playing instance, including ones left by earlier tests. The first
        // Stop and the Siren's start take four lines and are skipped, so the second Stop counts
        // only the Siren. An unknown action prints no FMOD line.
        Assert.Equal(new[] {
            "FMOD: bus:/SFX stopped 1 playing events", "block went past FMODBusActionFungus",
            "FMOD: bus:/SFX paused", "block went past FMODBusActionFungus",
            "FMOD: bus:/SFX resumed", "block went past FMODBusActionFungus",
            "block went past FMODBusActionFungus" },
            Run("bus Stop bus:/SFX", "event event:/Siren", "bus Stop bus:/SFX", "bus Pause bus:/SFX", "bus Resume bus:/SFX", "bus Jump bus:/SFX")[4..]);
    }

    [Fact]
    public void PostEventStartsAnInstance()
    {
        string[] lines = Run("event event:/Door");
        // The instance number keeps counting across tests, so only its form is checked.
        Assert.Matches(@"^FMOD: event:/Door instance #\d+ started$", lines[0]);
        Assert.Equal("block went past FMODPlayEventFungus", lines[1]);
    }

    [Fact]
    public void SetParameterGivesTheEmitterItsValue()
    {
        Assert.Equal(new[] { "FMOD: Emitter parameter Tension = 0.5", "block went past FMODSetParameterFungus" }, Run("param Tension 0.5"));
    }

    [Fact]
    public void KeyMTogglesMusicMute()
    {
        Assert.Equal(new[] { "FMOD: bus:/Music muted", "FMOD: bus:/Music unmuted" }, Run("key M", "key M"));
    }

    [Fact]
    public void OneShotStartsAFreshInstanceEachTime()
    {
        string[] lines = Run("oneshot event:/Bang", "oneshot event:/Bang");
        Assert.All(lines, line => Assert.Matches(@"^FMOD: event:/Bang instance #\d+ started$", line));
        // The two instances get different numbers.
        Assert.NotEqual(lines[0], lines[1]);
    }

    [Fact]
    public void SfxPlaysUnlessAlreadyPlaying()
    {
        // The sfx case runs a frame after playing, so the first direct call below plays again. The
        // second, in that same frame, finds the source still playing, so "playing" appears twice
        // in all.
        Assert.Equal("AudioSource on PlayAudioSource: playing", Run("sfx").Single());
        Host.sfx.PlaySFX();
        Host.sfx.PlaySFX();
        Assert.Equal(2, output.ToString().Split("playing").Length - 1);
    }

    [Fact]
    public void GizmosOutlineTheScaledColliders()
    {
        // Both shapes are drawn with the colour set on their trigger.
        Assert.Equal(new[] {
            "Gizmos: wire cube at (0, 0, 0), size (2, 3, 1), colour RGBA(0, 1, 0, 1)",
            "Gizmos: wire sphere at (0, 0, 0), radius 1, colour RGBA(1, 0, 0, 1)" }, Run("gizmos"));
    }
}
