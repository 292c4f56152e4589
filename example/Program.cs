// Does the game's part on the stand-in stubs/Sts2: loads the mod, adds the given cards to one
// player's deck and shows the mod's info panel. Usage: [--lang CODE] CARD[+]...
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using MegaCrit.Sts2.Core;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Screens.ModdingScreen;
using MegaCrit.Sts2.Core.Runs;

// MainLoop is installed as the current SynchronizationContext, so work posted to the context
// queues up and runs only when RunUntilIdle drains it on this thread.
var loop = new MainLoop();
SynchronizationContext.SetSynchronizationContext(loop);

// The mod loader: manifest, then the dll it names, then the [ModInitializer] method.
var manifest = JsonSerializer.Deserialize<ModManifest>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TripleCard.json")),
    new JsonSerializerOptions { IncludeFields = true })!;
var mod = new Mod { manifest = manifest };
var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, manifest.id + ".dll"));
foreach (var type in assembly.GetTypes())
{
    // Every type in the mod's dll that carries [ModInitializer] has its named static method
    // invoked with no arguments, public or not, before any cards or players exist.
    if (type.GetCustomAttribute<ModInitializerAttribute>() is { } initializer)
    {
        type.GetMethod(initializer.MethodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null);
    }
}

var language = "eng";
var entries = new List<string>();
for (var i = 0; i < args.Length; i++)
{
    // "--lang" takes the next argument as the language; a trailing "--lang" with no value is kept
    // as a card entry. For example, "--lang zhs RED_SLASH+" gives language zhs and one entry,
    // RED_SLASH+.
    if (args[i] == "--lang" && i + 1 < args.Length) language = args[++i];
    else entries.Add(args[i]);
}
LocManager.Instance = new LocManager { Language = language };

// Pools compare by reference, so these two objects are what tell red cards from green ones.
CardPoolModel red = new(), green = new();
ModelDb.AllCards.AddRange(new CardModel[]
{
    new("RED_STRIKE", CardRarity.Basic, red, CardType.Attack),
    new("RED_SLASH", CardRarity.Common, red, CardType.Attack),
    new("RED_GUARD", CardRarity.Common, red, CardType.Skill),
    new("RED_BOUND", CardRarity.Common, red, CardType.Skill) { IsRemovable = false },
    new("RED_FURY", CardRarity.Uncommon, red, CardType.Skill),
    new("RED_QUEST", CardRarity.Uncommon, red, CardType.Quest),
    new("RED_SECRET", CardRarity.Rare, red, CardType.Power) { ShouldShowInCardLibrary = false },
    new("GREEN_DART", CardRarity.Common, green, CardType.Attack),
    new("GREEN_DODGE", CardRarity.Uncommon, green, CardType.Skill),
    new("GREEN_STORM", CardRarity.Rare, green, CardType.Power),
});

// A single-player run: LocalContext.NetId stays null.
RunManager.Instance = new RunManager();
var player = new Player(1) { RunState = new RunState() };

foreach (var entry in entries)
{
    // ModelId is a record, so the lookup matches by category and entry text. TrimEnd strips every
    // trailing '+', which means "RED_SLASH++" still finds RED_SLASH.
    var canonical = ModelDb.GetByIdOrNull<CardModel>(new ModelId("CARD", entry.TrimEnd('+')));
    if (canonical == null)
    {
        Console.WriteLine($"unknown card {entry}");
        continue;
    }
    // CreateCard works on a copy of the canonical card with its owner set, so the ModelDb entry is
    // never changed by the upgrade below.
    var card = player.RunState.CreateCard(canonical, player);
    if (entry.EndsWith('+')) card.CurrentUpgradeLevel = 1;
    await CardPileCmd.Add(card, PileType.Deck);
    // Draining the loop here runs whatever was posted during this add before the next entry is
    // added.
    loop.RunUntilIdle();
}

Console.WriteLine("Deck:");
// The deck is read only after all entries are in, so it shows what the pile holds then, which need
// not match the argument list.
foreach (var card in player.Deck.Cards)
{
    Console.WriteLine($"  {card.Id.Entry} replay {card.BaseReplayCount} upgrade {card.CurrentUpgradeLevel}");
}

// The title and description come from Fill, which in the stub copies the manifest's name and
// description.
var panel = new NModInfoContainer();
panel.Fill(mod);
Console.WriteLine($"Mod info: {panel.Title}");
Console.WriteLine(panel.Description);
