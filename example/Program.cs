// The start: plays the Unity host's part. It builds what the editor's FungusScene holds, then turns
// each typed line into the player's action, runs a frame and prints what changed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Fungus;
using FMODUnity;
using SyleRen.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Build runs before any input, so every handled line finds the objects it needs already made and
// through their first frame.
Host.Build();
// Reads until standard input ends, when ReadLine gives null.
for (string line; (line = Console.ReadLine()) != null;)
{
    // A failing line, such as a missing second argument, a key name other than M or a number that
    // does not parse, prints the exception's message and the usage; the loop then goes on to the
    // next line.
    try { Host.Handle(line); }
    catch (Exception e) { Console.WriteLine($"{e.Message}\n{Host.Usage}"); }
}

/// <summary>
/// Holds what the scene is built from, so that each command in Handle can reach the same objects;
/// Build must run before Handle.
/// </summary>
public static class Host
{
    public const string Usage = "usage: search QUERY | say [NAME: ]TEXT | clear | key M | bus ACTION BUS | event EVENT | param NAME VALUE"
        + " | oneshot EVENT | sfx | go tunnel|hallway|apartment | fetch | gizmos | snippets FILE QUERY | knots FILE";

    static Flowchart flowchart;
    static List<Character> characters;
    static MessageManager messages;
    static SearchUI search;
    static RectTransform results;
    static MiniSceneManager scenes;
    static CrossSceneFetcher fetcher;
    static PlayFMODEvent playEvent;
    /// <summary>
    /// Public so that the tests can call PlaySFX directly, outside a handled line.
    /// </summary>
    public static PlayAudioSource sfx;
    static StudioEventEmitter emitter;
    static SelectableTrigger_Box box;
    static SelectableTrigger_Sphere sphere;

    // Objects of the tunnel scenes, as those scenes hold them.
    static Host() => SceneManager.sceneLoaded += (scene, mode) =>
    {
        // These objects are made while the scene finishes loading, so they belong to it and are
        // destroyed when it is unloaded. The static constructor runs before Host is first used, so
        // this handler is added once per process even though the tests call Build many times.
        if (scene.name == "InCar") { Tagged("Grosvenor", true); Tagged("Nacir", true); Tagged("Car", false); }
        if (scene.name == "Tunnel") Tagged("CameraStateDriver", true);
    };

    /// <summary>
    /// The object's name is its tag. Car gets no Animator, matching carObj, which is a
    /// GameObjectVariable.
    /// </summary>
    static void Tagged(string tag, bool animated)
    {
        var o = new GameObject(tag) { tag = tag };
        if (animated) o.AddComponent<Animator>();
    }

    public static void Build()
    {
        // A Single load ends every object left by an earlier Build, as in the tests. The scene is
        // only listed here.
        SceneManager.LoadScene("FungusScene");
        // This frame finishes loading FungusScene and makes it active, so every object made below
        // belongs to it.
        Engine.Frame();
        flowchart = Make<Flowchart>("Flowchart");
        // The order here is the order in which fetch prints the variables.
        foreach (string key in new[] { "grosvenorAnim", "nacirAnim", "ActiveCameraAnim" }) Variable<AnimatorVariable>(key);
        Variable<GameObjectVariable>("carObj");
        // Each Character's nameText is the same full name that the say command matches against.
        characters = new[] { "Det. Grosvenor", "Det. Nacir", "Marten", "Elle Lo", "Amari", "Harry", "Narrator" }
            .Select(name => Set(Make<Character>(name), "nameText", name)).ToList();

        messages = Make<MessageManager>("MessageManager");
        messages.flowchart = flowchart;
        messages.messageParent = new GameObject("Messages").transform;
        messages.messageBlockGrosvenerPrefab = Bubble("Grosvenor");
        messages.messageBlockNacirPrefab = Bubble("Nacir");
        messages.messageBlockMartenPrefab = Bubble("Marten");
        messages.messageBlockEllePrefab = Bubble("Elle");
        messages.messageBlockAmariPrefab = Bubble("Amari");
        messages.messageBlockHarryPrefab = Bubble("Harry");
        // Narrator has no bubble prefab among the six above.
        messages.typingBoxText = Make<Text>("TypingBox");

        // Title must be child 0 and Body child 1, because Tmp reads result rows by child index.
        var row = new GameObject("Row");
        Make<TextMeshProUGUI>("Title").transform.SetParent(row.transform);
        Make<TextMeshProUGUI>("Body").transform.SetParent(row.transform);
        search = Make<SearchUI>("SearchUI");
        Set(search, "corpus", new TextAsset(File.ReadAllText(DataPath("StoryCorpus.json"))));
        Set(search, "resultsPanel", results = Make<RectTransform>("Results"));
        Set(search, "resultPrefab", row);

        scenes = Make<MiniSceneManager>("MiniSceneManager");
        // No field holds it; the key command reaches it only by running a frame after the press.
        Make<FMODMuteMusic>("FMODMuteMusic");
        fetcher = Make<CrossSceneFetcher>("CrossSceneFetcher");
        fetcher.flowchart = flowchart;
        playEvent = Make<PlayFMODEvent>("PlayFMODEvent");
        sfx = Make<PlayAudioSource>("PlayAudioSource");
        sfx.gameObject.AddComponent<AudioSource>();
        emitter = Make<StudioEventEmitter>("Emitter");
        box = Make<SelectableTrigger_Box>("BoxTrigger");
        box.ColliderColour = new Color(0, 1, 0);
        box.transform.localScale = new Vector3(2, 1, 1);
        // The gizmos test expects this as a cube of size (2, 3, 1), the collider size scaled by
        // the object's scale.
        box.gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 3, 1);
        sphere = Make<SelectableTrigger_Sphere>("SphereTrigger");
        sphere.ColliderColour = new Color(1, 0, 0);
        sphere.transform.localScale = new Vector3(2, 2, 2);
        // The default radius of 0.5 at scale 2 is drawn as radius 1 in the gizmos test.
        sphere.gameObject.AddComponent<SphereCollider>();
        Make<empty>("empty");
        // This second frame wakes and starts every component made since the first frame, before
        // any line is handled.
        Engine.Frame();
    }

    static T Make<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

    /// <summary>
    /// The variable is a component on the flowchart's own object and is also listed so that a
    /// lookup by key finds it.
    /// </summary>
    static void Variable<T>(string key) where T : Variable, new()
    {
        T variable = flowchart.gameObject.AddComponent<T>();
        variable.key = key;
        flowchart.Variables.Add(variable);
    }

    /// <summary>
    /// PrintHistory reads the MessageText child of each copy as its child 0.
    /// </summary>
    static GameObject Bubble(string who)
    {
        var bubble = new GameObject(who + "Bubble");
        Make<Text>("MessageText").transform.SetParent(bubble.transform);
        return bubble;
    }

    // Private serialized fields are set as Unity's serializer sets them.
    static T Set<T>(T target, string field, object value)
    {
        // A missing field name makes GetField give null, and SetValue then throws. Returning the
        // target lets calls nest, as in the say case.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        return target;
    }

    /// <summary>
    /// A file in the working directory wins; otherwise the copy beside the program is used.
    /// </summary>
    static string DataPath(string file) => File.Exists(file) ? file : Path.Combine(AppContext.BaseDirectory, file);

    static T Command<T>() where T : Command, new() => new GameObject(typeof(T).Name).AddComponent<T>();

    // Runs a block holding the one command, then a frame.
    static void Run(Command command)
    {
        Block block = command.gameObject.AddComponent<Block>();
        block.CommandList.Add(command);
        // The coroutine runs to its first wait at once, so OnEnter is called here. A command that
        // continues inside OnEnter finishes the block with no wait. The frame then lets a command
        // that continues later move on.
        block.StartCoroutine(block.Execute());
        Engine.Frame();
        Console.WriteLine($"block {(command.IsExecuting ? "waits on" : "went past")} {command.GetType().Name}");
    }

    public static void Handle(string line)
    {
        // "bus Stop bus:/SFX" gives the word "bus" and rest "Stop bus:/SFX", and args are then
        // "Stop" and "bus:/SFX". The last part keeps its spaces, so a snippets query may hold
        // several words.
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        string[] args = rest.Split(' ', 2);
        switch (words[0])
        {
            case "search":
                search.Search(rest);
                Engine.Frame();
                foreach (Transform row in results) Console.WriteLine($"{Tmp(row, 0)} | {Tmp(row, 1)}");
                break;
            case "say":
                // Without "NAME: " the Say has no character, as narration has.
                string[] said = rest.Split(": ", 2);
                // "Det. Grosvenor: Wait" splits into the name and "Wait"; a name matching no
                // character falls to the usage text. said[^1] is the text whether or not a name
                // was given.
                Character speaker = said.Length < 2 ? null : characters.Find(c => c.NameText == said[0]);
                if (said.Length == 2 && speaker == null) goto default;
                // The box is filled first, so the printed box shows whether running the Say
                // emptied it.
                messages.typingBoxText.text = said[^1];
                Run(Set(Set(Command<Say>(), "character", speaker), "storyText", said[^1]));
                PrintHistory();
                Console.WriteLine($"typing box: \"{messages.typingBoxText.text}\"");
                break;
            case "clear":
                messages.ClearChatBlocks();
                Engine.Frame();
                PrintHistory();
                break;
            case "key":
                // A press lasts one frame, because every frame clears the keys pressed.
                Input.Press(Enum.Parse<KeyCode>(rest));
                Engine.Frame();
                break;
            case "bus":
                var action = Command<FMODBusActionFungus>();
                action.eventAction = args[0];
                action.busName = args[1];
                Run(action);
                break;
            case "event":
                var post = Command<FMODPlayEventFungus>();
                post.eventName = rest;
                Run(post);
                break;
            case "param":
                var parameter = Command<FMODSetParameterFungus>();
                parameter.parameterName = args[0];
                // The invariant culture reads "0.5" the same in every locale.
                parameter.rtpcValue = float.Parse(args[1], CultureInfo.InvariantCulture);
                parameter.eventEmitter = emitter;
                Run(parameter);
                break;
            case "oneshot":
                playEvent.PlayOneShot(rest);
                Engine.Frame();
                break;
            case "sfx":
                sfx.PlaySFX();
                Engine.Frame();
                break;
            case "go":
                // A place name outside these three prints the usage.
                Action go = rest switch { "tunnel" => scenes.LoadTunnel, "hallway" => scenes.LoadHallway, "apartment" => scenes.LoadApartment, _ => null };
                if (go == null) goto default;
                go();
                Engine.Frame();
                Console.WriteLine("scenes: " + string.Join(", ", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name))
                    + "; active: " + SceneManager.GetActiveScene().name);
                break;
            case "fetch":
                // No frame is run. Each variable prints the name of the object it holds, or
                // "none".
                fetcher.FetchXSceneAnims();
                foreach (Variable v in flowchart.Variables) Console.WriteLine($"{v.key}: {(v.GetValue() as UnityEngine.Object)?.name ?? "none"}");
                break;
            case "gizmos":
                box.OnDrawGizmos();
                sphere.OnDrawGizmos();
                break;
            case "snippets":
                TextSnippet[] snippets = TextSnippetSearch.BreakApartScript(File.ReadAllText(DataPath(args[0])));
                foreach (SearchResult result in TextSnippetSearch.Search(args[1], snippets)) Console.WriteLine($"{result.score}: {result.highlightedBody}");
                break;
            case "knots":
                TextSnippetSearch.ParseScript(File.ReadAllText(DataPath(rest)));
                break;
            default:
                Console.WriteLine(Usage);
                break;
        }
    }

    /// <summary>
    /// Trims the row's text and joins its lines, so each result prints on one line.
    /// </summary>
    static string Tmp(Transform row, int child) => row.GetChild(child).GetComponent<TextMeshProUGUI>().text.Trim().Replace("\n", " ");

    static void PrintHistory()
    {
        Console.WriteLine("history:");
        foreach (Transform bubble in messages.messageParent)
            Console.WriteLine($"  {bubble.name}: {bubble.GetChild(0).GetComponent<Text>().text}");
    }
}
