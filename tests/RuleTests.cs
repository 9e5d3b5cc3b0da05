/*
 * Covers the rules the jobs rest on. These are which game mode pickers get navigation, that errors
 * in a fix are logged once, and when the lobby chain is rebuilt. It also covers how a gamepad text
 * box lets go of focus, that mouse and keyboard are left alone, and how the item picker finds its
 * column count.
 */
using System.Linq;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GamepadFixes.Tests.Game;
using static GamepadFixes.Tests.JobTests;

namespace GamepadFixes.Tests;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
[Collection("Game")]
public class RuleTests
{
    [Fact]
    public void GameModePickerWithoutAChainGetsVerticalAndOtherCasesAreLeftAlone()
    {
        var column = Closed("Column");
        var alone = Add<CarouselController>("GameMode", column);
        alone.settingName = "gamemode";
        var other = Add<CarouselController>("Difficulty", column);
        other.settingName = "difficulty";
        var above = Add<MPButton>("Above", column);
        var linked = Add<CarouselController>("LinkedGameMode", column);
        linked.settingName = "gamemode";
        var below = Add<MPButton>("Below", column);
        var buttons = new[] { alone, other, linked }.Select(c => c.gameObject.AddComponent<MPButton>()).ToArray();
        // Only the unlinked gamemode picker, starting at None, is switched to Vertical. The
        // difficulty carousel keeps None, and the picker already in an explicit chain keeps its
        // link to below.
        buttons[0].navigation.mode = Navigation.Mode.None;
        buttons[1].navigation.mode = Navigation.Mode.None;
        above.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = buttons[2] };
        buttons[2].navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = above, selectOnDown = below };

        column.gameObject.SetActive(true);

        Assert.Equal(Navigation.Mode.Vertical, buttons[0].navigation.mode);
        Assert.Equal(Navigation.Mode.None, buttons[1].navigation.mode);
        Assert.Equal(below, buttons[2].FindSelectableOnDown());
    }

    [Fact]
    public void ErrorsInAFixAreLoggedOnceAndNeverReachTheGame()
    {
        // Neither object has the child the fix needs: the panel has no Layout, and the lobby has
        // no player list container.
        var panel = Closed("PanelWithoutLayout");
        panel.gameObject.AddComponent<HostGamePanelController>();
        var lobby = Add<LobbyUserList>("LobbyWithoutPlayerList");

        var output = Logged(() =>
        {
            // Activating the panel twice must still give one 'layout not found' line, and the
            // lobby's failure must be logged rather than thrown.
            panel.gameObject.SetActive(true);
            panel.gameObject.SetActive(false);
            panel.gameObject.SetActive(true);
            lobby.RebuildPlayers();
        });

        Assert.Single(output.Split('\n'), line => line.Contains("Host Game panel layout not found"));
        Assert.Contains("Failed to fix lobby player list navigation", output);
    }

    [Fact]
    public void LobbyIsRelinkedOnlyWhenItsRowCountChanges()
    {
        var (lobby, invite, rows, _) = OpenLobby(2);
        lobby.RebuildPlayers();
        // Extra is added after the first rebuild, but a rebuild with the same two rows keeps the
        // old chain, so invite still leads to the first row.
        var extra = Add<MPButton>("Extra", lobby.transform);

        lobby.RebuildPlayers();
        Assert.Equal(rows[0][0], invite.FindSelectableOnDown());

        AddPlayerRow(lobby);
        // A third row changes the count, so this rebuild relinks and takes in Extra, directly
        // below invite.
        lobby.RebuildPlayers();
        Assert.Equal(extra, invite.FindSelectableOnDown());
    }

    [Fact]
    public void TextBoxLeavesOnLeftRightOrAFailedActivationAndHoldsBackOnlyCancel()
    {
        var submit = new GameObject("MenuSubmit");
        submit.AddComponent<MPEventSystemLocator>();
        var menuSubmit = submit.AddComponent<HGGamepadInputEvent>();
        menuSubmit.actionName = "UISubmit";
        var menuCancel = submit.AddComponent<HGGamepadInputEvent>();
        menuCancel.actionName = "UICancel";
        int submitted = 0, cancelled = 0;
        menuSubmit.actionEvent.AddListener(() => submitted++);
        menuCancel.actionEvent.AddListener(() => cancelled++);
        var (_, row, field, _) = OpenHostGamePanel();

        row.onClick.Invoke();
        Time.Step();
        // While typing, submit still reaches the menu but cancel is held back, giving one submit
        // and no cancels.
        EventSystem.player.Press("UISubmit");
        EventSystem.player.Press("UICancel");
        Time.Step();
        Assert.Equal((1, 0), (submitted, cancelled));

        row.onClick.Invoke();
        Time.Step();
        // A left press on the horizontal axis ends typing and hands the selection back to the row.
        EventSystem.player.Press("UIHorizontal", negative: true);
        Time.Step();
        Assert.False(field.isFocused);
        Assert.Equal(row.gameObject, EventSystem.currentSelectedGameObject);

        // With the field disabled, activation never takes: the field stays selected through three
        // Steps, and the fourth gives the selection back to the row.
        field.enabled = false;
        row.onClick.Invoke();
        Time.Step();
        Time.Step();
        Time.Step();
        Assert.Equal(field.gameObject, EventSystem.currentSelectedGameObject);
        Time.Step();
        Assert.Equal(row.gameObject, EventSystem.currentSelectedGameObject);
    }

    [Fact]
    public void KeyboardAndMouseInputIsLeftToTheGame()
    {
        var (_, _, field, _) = OpenHostGamePanel();
        var toggle = Add<MPToggle>("Checkbox");
        toggle.gameObject.AddComponent<MPEventSystemLocator>();
        toggle.hoverGraphic = Add<Graphic>("Hover", toggle.transform);
        // Mouse and keyboard input makes the plugin stand aside. The finally block restores
        // Gamepad, because this event system is shared across the collection's tests.
        EventSystem.currentInputSource = MPEventSystem.InputSource.MouseAndKeyboard;
        try
        {
            EventSystem.SetSelectedGameObject(field.gameObject);
            Time.Step();
            Assert.True(field.isFocused);

            EventSystem.SetSelectedGameObject(toggle.gameObject);
            Time.Step();
            Assert.False(toggle.hoverGraphic.enabled);
        }
        finally
        {
            EventSystem.currentInputSource = MPEventSystem.InputSource.Gamepad;
        }
    }

    [Fact]
    public void ItemPickerColumnsComeFromItsGridAndAnUnknownShapeIsLeftAlone()
    {
        var twelve = Enumerable.Repeat(true, 12).ToArray();
        var thirteen = Enumerable.Repeat(true, 13).ToArray();

        // Three fixed rows of 12 give Ceil(12/3) = 4 columns, so 0's down is 4, and 3 ends the
        // first row with nothing to its right.
        var (_, byRows) = OpenPicker(twelve, GridLayoutGroup.Constraint.FixedRowCount, 3);
        Assert.Equal(byRows[4], byRows[0].navigation.selectOnDown);
        Assert.Null(byRows[3].navigation.selectOnRight);
        (_, byRows) = OpenPicker(thirteen, GridLayoutGroup.Constraint.FixedRowCount, 3);
        Assert.Equal(byRows[5], byRows[0].navigation.selectOnDown);

        // Without a grid, maxColumnCount of 2 sets the columns, so 0's down is 2.
        var (_, noGrid) = OpenPicker(twelve, null, 2);
        Assert.Equal(noGrid[2], noGrid[0].navigation.selectOnDown);

        var (_, flexible) = OpenPicker(twelve, GridLayoutGroup.Constraint.Flexible, 3);
        var (_, fromBelow) = OpenPicker(twelve, GridLayoutGroup.Constraint.FixedColumnCount, 3, GridLayoutGroup.Corner.LowerLeft);
        // A flexible grid and one filled from the lower left are shapes the fix leaves alone, so
        // the buttons keep Automatic.
        Assert.Equal(Navigation.Mode.Automatic, flexible[0].navigation.mode);
        Assert.Equal(Navigation.Mode.Automatic, fromBelow[0].navigation.mode);
    }
}
