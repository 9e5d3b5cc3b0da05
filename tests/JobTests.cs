using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GamepadFixes.Tests.Game;

namespace GamepadFixes.Tests;

/// <summary>One test a job (J1–J12), each from Plugin.Awake through the stand-in game.</summary>
[Collection("Game")]
public class JobTests
{
    [Fact]
    public void HostGamePanelChainsVisibleRowsIntoTheHostButtonAndTextBoxesGetGamepadEditing()
    {
        var panel = Closed("HostGamePanel");
        var host = panel.gameObject.AddComponent<HostGamePanelController>();
        var layout = Node("Layout", panel);
        host.gameModePicker = Add<CarouselController>("GameMode", layout);
        var gameMode = host.gameModePicker.gameObject.AddComponent<MPButton>();
        var textBox = Add<SettingsTextBox>("ServerName", layout);
        textBox.textbox = Add<TMP_InputField>("InputField", textBox.transform);
        var row = textBox.gameObject.AddComponent<MPButton>();
        Add<MPButton>("Hidden", layout).gameObject.SetActive(false);
        var hostButton = Add<MPButton>("HostGameButton", panel);

        panel.gameObject.SetActive(true);

        Assert.Equal(row, gameMode.FindSelectableOnDown());
        Assert.Equal(hostButton, row.FindSelectableOnDown());
        Assert.Equal(row, hostButton.FindSelectableOnUp());
        Assert.Null(hostButton.FindSelectableOnDown());
        Assert.Null(gameMode.FindSelectableOnUp());
        row.onClick.Invoke();
        Time.Step();
        Assert.True(textBox.textbox.isFocused);
    }
}
