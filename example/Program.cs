// The start: plays the host's part and no more. As BepInEx does, it puts the plug-in on a
// GameObject so its Awake runs; then, as the game does, it builds and opens a Host Game panel
// from the stand-in classes and prints where up and down lead from each of its controls.
using System;
using GamepadFixes;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

new GameObject("BepInEx_Manager").AddComponent<Plugin>();

var eventSystem = new GameObject("MPEventSystem").AddComponent<MPEventSystem>();
eventSystem.player = new Rewired.Player();
eventSystem.currentInputSource = MPEventSystem.InputSource.Gamepad;

var panel = new GameObject("HostGamePanel");
panel.SetActive(false);
var host = panel.AddComponent<HostGamePanelController>();
var layout = Node("Layout", panel.transform);

host.gameModePicker = Add<CarouselController>("GameMode", layout);
host.gameModePicker.settingName = "gamemode";
var gameMode = host.gameModePicker.gameObject.AddComponent<MPButton>();

var serverName = Add<SettingsTextBox>("ServerName", layout);
serverName.textbox = Add<TMP_InputField>("InputField", serverName.transform);
var serverNameRow = serverName.gameObject.AddComponent<MPButton>();

Node("Password", layout).gameObject.SetActive(false);
var friendsOnly = Add<MPToggle>("FriendsOnly", layout);
friendsOnly.hoverGraphic = Add<Graphic>("Hover", friendsOnly.transform);
var hostButton = Add<MPButton>("HostGameButton", panel.transform);

panel.SetActive(true);
Time.Step();

foreach (Selectable control in new Selectable[] { gameMode, serverNameRow, friendsOnly, hostButton })
{
    Console.WriteLine($"{control.name,-15} up: {Name(control.FindSelectableOnUp()),-15} down: {Name(control.FindSelectableOnDown())}");
}

static string Name(Selectable control) => control != null ? control.name : "(none)";

static Transform Node(string name, Transform parent)
{
    var node = new GameObject(name).transform;
    node.parent = parent;
    return node;
}

static T Add<T>(string name, Transform parent) where T : Component, new() =>
    Node(name, parent).gameObject.AddComponent<T>();
