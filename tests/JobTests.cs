/*
 * Runs each of the plugin's jobs end to end. Each test builds a menu from the game's UI classes
 * and lets the engine wake it. It then steps frames and checks navigation links, selection,
 * text-box focus and log output. Most roots come from Closed and are activated only at the end.
 * Input goes through EventSystem.player.Press and Time.Step, and Logged returns what a block wrote
 * to the log. The builders here are reused by RuleTests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RoR2;
using RoR2.RemoteGameBrowser;
using RoR2.UI;
using RoR2.UI.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GamepadFixes.Tests.Game;

namespace GamepadFixes.Tests;

/// <summary>One test a job, each from Plugin.Awake through the stand-in game.</summary>
[Collection("Game")]
public class JobTests
{
    /// <summary>Opens a Host Game panel: a game mode picker, a text box row, a hidden row, and the Host Game button beside the layout.</summary>
    internal static (MPButton gameMode, MPButton row, TMP_InputField field, MPButton hostButton) OpenHostGamePanel()
    {
        // The layout holds, in order, the game mode picker, the ServerName text-box row, a hidden
        // button and a FriendsOnly row whose checkbox sits one level down. The Host Game button is
        // a child of the panel, not of the layout.
        var panel = Closed("HostGamePanel");
        var host = panel.gameObject.AddComponent<HostGamePanelController>();
        var layout = Node("Layout", panel);
        host.gameModePicker = Add<CarouselController>("GameMode", layout);
        host.gameModePicker.settingName = "gamemode";
        var gameMode = host.gameModePicker.gameObject.AddComponent<MPButton>();
        var textBox = Add<SettingsTextBox>("ServerName", layout);
        textBox.textbox = Add<TMP_InputField>("InputField", textBox.transform);
        // The row's MPButton is on the text box's own GameObject, named ServerName, while the
        // input field is a child of it, so clicking the row and focusing the field are separate
        // things.
        var row = textBox.gameObject.AddComponent<MPButton>();
        Add<MPButton>("Hidden", layout).gameObject.SetActive(false);
        Add<MPToggle>("Checkbox", Node("FriendsOnly", layout));
        var hostButton = Add<MPButton>("HostGameButton", panel);
        // Activation comes only after every row exists, so whatever runs on activation sees the
        // finished layout.
        panel.gameObject.SetActive(true);
        return (gameMode, row, textBox.textbox, hostButton);
    }

    [Fact]
    public void StartPatchesEveryTargetAndLogsOneThatIsMissing()
    {
        // Harmony's registry is global, so this counts every method patched under the plugin's
        // GUID, however many tests have already run.
        var patched = Harmony.GetAllPatchedMethods().Count(method => Harmony.GetPatchInfo(method).Owners.Contains(Plugin.PluginGUID));
        Assert.Equal(16, patched);
        Assert.DoesNotContain("Could not patch", Log.ToString());

        var tryPatch = typeof(Plugin).GetMethod("TryPatch", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        // A null original forces the failure path. Invoke would rethrow an exception, so the test
        // passes only if TryPatch logs the failure and returns.
        var output = Logged(() => tryPatch.Invoke(Game.Plugin, new object[] { null, typeof(Plugin), "OnCarouselReady", false }));
        Assert.Contains("Could not patch 'OnCarouselReady'", output);
    }

    [Fact]
    public void GameModePickerIsSlottedIntoItsSiblingsExplicitChain()
    {
        var column = Node("Column");
        var above = Add<MPButton>("Above", column);
        var picker = Add<CarouselController>("GameMode", column);
        var pickerButton = picker.gameObject.AddComponent<MPButton>();
        var below = Add<MPButton>("Below", column);
        // Before the fix, above and below point straight at each other; Initialize must splice the
        // picker's button in between, in both directions.
        above.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = below };
        below.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = above };
        picker.settingName = "gamemode";

        picker.Initialize();

        Assert.Equal(pickerButton, above.FindSelectableOnDown());
        Assert.Equal(above, pickerButton.FindSelectableOnUp());
        Assert.Equal(below, pickerButton.FindSelectableOnDown());
        Assert.Equal(pickerButton, below.FindSelectableOnUp());
    }

    [Fact]
    public void HostGamePanelChainsVisibleRowsIntoTheHostButtonAndTextBoxesGetGamepadEditing()
    {
        var (gameMode, row, field, hostButton) = OpenHostGamePanel();

        // The checkbox sits one level below its FriendsOnly row, so the chain has to reach into
        // nested rows, and the hidden button before it is skipped.
        var checkbox = row.transform.parent.Find("FriendsOnly").GetChild(0).GetComponent<MPToggle>();
        Assert.Equal(row, gameMode.FindSelectableOnDown());
        Assert.Equal(checkbox, row.FindSelectableOnDown());
        Assert.Equal(hostButton, checkbox.FindSelectableOnDown());
        Assert.Equal(checkbox, hostButton.FindSelectableOnUp());
        // Both ends give null, because this panel's chain does not wrap, unlike the multiplayer
        // menus.
        Assert.Null(hostButton.FindSelectableOnDown());
        Assert.Null(gameMode.FindSelectableOnUp());
        // Clicking the row and stepping one frame is what puts the field into typing mode.
        row.onClick.Invoke();
        Time.Step();
        Assert.True(field.isFocused);
    }

    [Fact]
    public void ServerBrowserFiltersGetNavigationALinkedChainAndGamepadTextEditing()
    {
        var root = Closed("Browser");
        var browser = root.gameObject.AddComponent<RemoteGameBrowserController>();
        var scroll = Add<ScrollRect>("Scroll", root);
        browser.filterControlContainer = Node("Filters", scroll.transform);
        var region = Add<MPButton>("MainControl", Node("Region", browser.filterControlContainer));
        // A hidden filter row between Region and Name must stay out of the chain, so region links
        // straight to name.
        Add<MPButton>("MainControl", Node("Hidden", browser.filterControlContainer)).transform.parent.gameObject.SetActive(false);
        var name = Add<TMP_InputField>("MainControl", Node("Name", browser.filterControlContainer));
        var outline = Add<Graphic>("Outline for Depth", name.transform);
        // Both filters start with navigation None, so the Automatic asserted below can only come
        // from the fix.
        region.navigation.mode = Navigation.Mode.None;
        name.navigation.mode = Navigation.Mode.None;
        var cards = Node("Cards", root);
        browser.cardPrefab = Node("CardPrefab", cards).gameObject;
        var card = Add<MPButton>("Card", cards);
        card.navigation.mode = Navigation.Mode.Vertical;
        root.gameObject.SetActive(true);
        // One Step after activation sends Start and the first Update, so anything fixed on that
        // frame is in place for the asserts.
        Time.Step();

        Assert.Equal(Navigation.Mode.Automatic, region.navigation.mode);
        Assert.Equal(name, region.FindSelectableOnDown());
        Assert.Equal(region, name.FindSelectableOnUp());
        Assert.Single(scroll.GetComponentsInChildren<ScrollToSelection>(true));
        Assert.Equal(Navigation.Mode.Automatic, card.navigation.mode);

        EventSystem.SetSelectedGameObject(name.gameObject);
        Time.Step();
        // A gamepad selection of the name filter recolours its Outline away from white; selecting
        // something else later must put white back.
        Assert.NotEqual(Color.white, outline.color);
        EventSystem.player.Press("UISubmit");
        Time.Step();
        Assert.True(name.isFocused);

        // A name filter that cannot be used drops out of the chain, leaving region with nothing
        // below it.
        name.interactable = false;
        Assert.Null(region.FindSelectableOnDown());
        EventSystem.SetSelectedGameObject(region.gameObject);
        Time.Step();
        Assert.Equal(Color.white, outline.color);
    }

    [Fact]
    public void LobbyButtonsGetNavigationEachLoggedOnce()
    {
        var root = Closed("Lobby");
        var lobby = root.gameObject.AddComponent<LobbyUserList>();
        var invite = Add<MPButton>("InviteFriends", root);
        lobby.copyLobbyButton = Add<MPButton>("CopyLobby", Node("Header", root));
        invite.navigation.mode = Navigation.Mode.None;
        lobby.copyLobbyButton.navigation.mode = Navigation.Mode.None;

        var output = Logged(() => root.gameObject.SetActive(true));

        Assert.Equal(Navigation.Mode.Automatic, invite.navigation.mode);
        Assert.Equal(Navigation.Mode.Automatic, lobby.copyLobbyButton.navigation.mode);
        // Exactly one line may name the invite button, so a fix or log repeated on a later wake
        // fails here.
        Assert.Single(output.Split('\n'), line => line.Contains("lobby button 'InviteFriends'"));
    }

    /// <summary>Opens a lobby whose list holds the given number of player rows.</summary>
    internal static (LobbyUserList lobby, MPButton invite, List<MPButton[]> rows, MPButton leave) OpenLobby(int players)
    {
        var root = Closed("Lobby");
        var lobby = root.gameObject.AddComponent<LobbyUserList>();
        var invite = Add<MPButton>("InviteFriends", root);
        lobby.playerListContainer = Node("Players", Add<ScrollRect>("Scroll", root).transform);
        lobby.leaveLobbyButton = Add<MPButton>("LeaveLobby", Node("Footer", root));
        var rows = new List<MPButton[]>();
        // Rows are added before the lobby is activated, so the first wake already sees all of
        // them.
        for (var i = 0; i < players; i++)
        {
            rows.Add(AddPlayerRow(lobby));
        }
        root.gameObject.SetActive(true);
        return (lobby, invite, rows, lobby.leaveLobbyButton);
    }

    /// <summary>A player row whose Invite, Promote and Voice buttons its ChildLocator finds.</summary>
    internal static MPButton[] AddPlayerRow(LobbyUserList lobby)
    {
        var row = Node("Player", lobby.playerListContainer);
        row.gameObject.AddComponent<ChildLocator>();
        var buttons = Node("Buttons", row);
        // Each row's three buttons share one Buttons node in Invite, Promote, Voice order, and the
        // chain is expected to follow that order.
        return new[] { "InviteButton", "PromoteButton", "VoiceButton" }.Select(name => Add<MPButton>(name, buttons)).ToArray();
    }

    [Fact]
    public void LobbyPlayerListChainsEachRowsButtonsIntoTheFooter()
    {
        var (lobby, invite, rows, leave) = OpenLobby(3);

        lobby.RebuildPlayers();

        // With three rows the expected chain has eleven entries: invite, nine row buttons and
        // leave. Each of its ten neighbouring pairs is checked in both directions.
        var chain = new List<Selectable> { invite };
        chain.AddRange(rows.SelectMany(row => row));
        chain.Add(leave);
        for (var i = 0; i < chain.Count - 1; i++)
        {
            Assert.Equal(chain[i + 1], chain[i].FindSelectableOnDown());
            Assert.Equal(chain[i], chain[i + 1].FindSelectableOnUp());
        }
        Assert.Null(leave.FindSelectableOnDown());
        Assert.NotNull(lobby.playerListContainer.GetComponentInParent<ScrollToSelection>(true));
    }

    /// <summary>Opens a menu whose column holds the game mode picker and a button, with its back button apart.</summary>
    static MPButton[] OpenMenu<T>(Action<T, CarouselController, MPButton> assign) where T : MonoBehaviour, new()
    {
        var root = Closed("Menu");
        var column = Node("Column", root);
        var picker = Add<CarouselController>("GameMode", column);
        // buttons[0] is the picker's MPButton and buttons[1] the Host button in the same column.
        // buttons[2] is the back button under a separate Footer.
        var buttons = new[] { picker.gameObject.AddComponent<MPButton>(), Add<MPButton>("Host", column), Add<MPButton>("Back", Node("Footer", root)) };
        // The callback fills in the controller's picker and back button before activation, so one
        // builder serves both menu types.
        assign(root.gameObject.AddComponent<T>(), picker, buttons[2]);
        root.gameObject.SetActive(true);
        return buttons;
    }

    [Fact]
    public void MultiplayerMenusChainTheirColumnAndBackButtonWrapping()
    {
        var online = OpenMenu<MultiplayerMenuController>((menu, picker, back) => (menu.gameModePicker, menu.backButton) = (picker, back));
        var local = OpenMenu<LocalMultiplayerMenuController>((menu, picker, back) => (menu.gameModePicker, menu.backButton) = (picker, back));

        foreach (var buttons in new[] { online, local })
        {
            Assert.Equal(buttons[1], buttons[0].FindSelectableOnDown());
            Assert.Equal(buttons[2], buttons[1].FindSelectableOnDown());
            // The back button's down wraps to the top of the column, and the picker's up wraps to
            // the back button, closing the loop.
            Assert.Equal(buttons[0], buttons[2].FindSelectableOnDown());
            Assert.Equal(buttons[2], buttons[0].FindSelectableOnUp());
        }
    }

    [Fact]
    public void GamepadTextBoxStartsTypingFromItsRowAndCancelReturnsWithoutClosingTheMenu()
    {
        var (_, row, field, _) = OpenHostGamePanel();
        var cancel = new GameObject("MenuCancel");
        cancel.AddComponent<MPEventSystemLocator>();
        var menuCancel = cancel.AddComponent<HGGamepadInputEvent>();
        menuCancel.actionName = "UICancel";
        var cancelled = 0;
        menuCancel.actionEvent.AddListener(() => cancelled++);

        // Selecting the field itself by gamepad must not start typing; only clicking its row does.
        EventSystem.SetSelectedGameObject(field.gameObject);
        Time.Step();
        Assert.False(field.isFocused);

        row.onClick.Invoke();
        Time.Step();
        Assert.True(field.isFocused);

        // The first cancel only ends typing and hands the selection back to the row, without
        // reaching the menu's cancel event; the second cancel does reach it.
        EventSystem.player.Press("UICancel");
        Time.Step();
        Assert.False(field.isFocused);
        Assert.Equal(row.gameObject, EventSystem.currentSelectedGameObject);
        Assert.Equal(0, cancelled);

        EventSystem.player.Press("UICancel");
        Time.Step();
        Assert.Equal(1, cancelled);
    }

    [Fact]
    public void HoverDoesNotTakeTheSelectionFromABoxBeingTypedInto()
    {
        var (gameMode, row, field, _) = OpenHostGamePanel();
        var checkbox = new MPControlHelper { owner = Add<MPToggle>("Checkbox") };
        row.onClick.Invoke();
        Time.Step();

        // While the field is being typed into, hovering over the picker or the checkbox must not
        // take the selection away; once typing ends, the same hover selects the checkbox.
        gameMode.OnPointerEnter();
        checkbox.OnPointerEnter();
        Assert.Equal(field.gameObject, EventSystem.currentSelectedGameObject);

        field.DeactivateInputField();
        checkbox.OnPointerEnter();
        Assert.Equal(checkbox.owner.gameObject, EventSystem.currentSelectedGameObject);
    }

    [Fact]
    public void GamepadSelectedCheckboxShowsItsHoverGraphic()
    {
        var toggle = Add<MPToggle>("Checkbox");
        toggle.gameObject.AddComponent<MPEventSystemLocator>();
        toggle.hoverGraphic = Add<Graphic>("Hover", toggle.transform);

        // A gamepad selection turns the checkbox's hover graphic on, and clearing the selection
        // turns it off again.
        EventSystem.SetSelectedGameObject(toggle.gameObject);
        Time.Step();
        Assert.True(toggle.hoverGraphic.enabled);

        EventSystem.SetSelectedGameObject(null);
        Time.Step();
        Assert.False(toggle.hoverGraphic.enabled);
    }

    /// <summary>An item picker of the given grid whose buttons are interactable where the options say so.</summary>
    internal static (PickupPickerPanel panel, MPButton[] buttons) OpenPicker(bool[] options, GridLayoutGroup.Constraint? constraint,
        int count, GridLayoutGroup.Corner corner = GridLayoutGroup.Corner.UpperLeft)
    {
        // maxColumnCount gets the same count as the grid's constraint; without a grid it is the
        // only source of the column count.
        var panel = Add<PickupPickerPanel>("PickupPicker");
        panel.maxColumnCount = count;
        if (constraint != null)
        {
            panel.gridlayoutGroup = panel.gameObject.AddComponent<GridLayoutGroup>();
            panel.gridlayoutGroup.constraint = constraint.Value;
            panel.gridlayoutGroup.constraintCount = count;
            panel.gridlayoutGroup.startCorner = corner;
        }
        panel.SetPickupOptions(options);
        return (panel, panel.GetComponentsInChildren<MPButton>(true));
    }

    [Fact]
    public void ItemPickerGridSkipsButtonsThatCanNotBePicked()
    {
        // With three columns the grid is 0 1 2 over 3 4 5, and button 1 cannot be picked.
        var options = new[] { true, false, true, true, true, true };
        var (panel, buttons) = OpenPicker(options, GridLayoutGroup.Constraint.FixedColumnCount, 3);

        // Moving right from 0 skips 1 to reach 2. Moving up from 4, whose column holds only the
        // unpickable 1, lands on 0, and 0's down is the 3 below it.
        Assert.Equal(buttons[2], buttons[0].navigation.selectOnRight);
        Assert.Equal(buttons[0], buttons[2].navigation.selectOnLeft);
        Assert.Equal(buttons[0], buttons[4].navigation.selectOnUp);
        Assert.Equal(buttons[3], buttons[0].navigation.selectOnDown);

        // A fallback flag on an unpickable button is cleared by the next SetPickupOptions. It
        // comes back once the button can be picked again, and the button then regains its place
        // above 4.
        buttons[1].defaultFallbackButton = true;
        panel.SetPickupOptions(options);
        Assert.False(buttons[1].defaultFallbackButton);
        panel.SetPickupOptions(Enumerable.Repeat(true, 6).ToArray());
        Assert.True(buttons[1].defaultFallbackButton);
        Assert.Equal(buttons[1], buttons[4].navigation.selectOnUp);
    }

    [Fact]
    public void TextBoxDiagnosticsLogStateChangesAndCharacterCountsNeverTheText()
    {
        var (_, row, field, _) = OpenHostGamePanel();

        var output = Logged(() =>
        {
            EventSystem.SetSelectedGameObject(field.gameObject);
            Time.Step();
            // A second Step with nothing changed must log nothing new, so the typing=False line
            // appears only once.
            Time.Step();
            row.onClick.Invoke();
            Time.Step();
            // Seven typed characters must show up as a count of 7, and the text itself must never
            // reach the log.
            Input.inputString = "hunter2";
            Time.Step();
            // The row's GameObject is the ServerName text box itself, which is why the
            // lost-selection line names 'ServerName'.
            EventSystem.SetSelectedGameObject(row.gameObject);
            Time.Step();
        });

        Assert.Single(output.Split('\n'), line => line.Contains("[Text box ServerName] selected, typing=False"));
        Assert.Contains("[Text box ServerName] selected, typing=True", output);
        Assert.Contains("[Text box ServerName] 7 character(s) reached the game this frame", output);
        Assert.Contains("[Text box ServerName] lost selection to 'ServerName'", output);
        Assert.DoesNotContain("hunter2", output);
    }
}
