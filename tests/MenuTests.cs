/*
 * Tests the main menu through Play's commands: the panel fades between main and play, the exit
 * request, the sliders and mute toggles on the audio mixer, the saved player name, and the paging
 * of the controls screen. Mixer levels are read straight from the menu's private mixer, and one
 * level is read from the text Play.Start returns.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Reads the menu's private mixer by reflection and fails the test if the named parameter
    /// cannot be read.
    /// </summary>
    private static float Level(string a_channel)
    {
        AudioMixer mixer = Play.Field<AudioMixer>(Play.Find("Menu").GetComponent<MainMenu>(), "mainOutput");
        Assert.True(mixer.GetFloat(a_channel, out float level));
        return level;
    }

    [Fact]
    public void PlayFadesTheMainPanelOutThenBackReturnsAndExitQuits()
    {
        // Five frames after Play is clicked, the main panel is still shown, fading out.
        Play.Start("click MainMenu.OnPlayButton", "frames 5");
        Assert.True(Play.Find("MainPanel").activeSelf);
        Assert.Equal("Main_Fade", Play.Find("MainPanel").GetComponent<Animator>().state);

        Play.Run("frames 15");
        Assert.False(Play.Find("MainPanel").activeSelf);
        Assert.True(Play.Find("PlayPanel").activeSelf);
        Assert.Equal("Play_Show", Play.Find("PlayPanel").GetComponent<Animator>().state);

        Play.Run("click MainMenu.OnBackButton", "frames 20");
        Assert.True(Play.Find("MainPanel").activeSelf);
        Assert.False(Play.Find("PlayPanel").activeSelf);
        Assert.Equal("Main_Show", Play.Find("MainPanel").GetComponent<Animator>().state);

        Play.Run("click MainMenu.OnExitButton");
        Assert.True(Host.quitRequested);
    }

    [Fact]
    public void SlidersDriveTheMixerAndAMuteHoldsUntilToggledBack()
    {
        // The music level is checked in the printed log, and the other channels through the mixer;
        // the master slider at -70 lands at -55 rather than at the slider's value.
        string log = Play.Start("slider MusicSlider -20", "slider SFXSlider -30", "slider VoiceSlider -40", "slider MasterSlider -70", "frames 1");
        Assert.Contains("Mixer Music = -20 dB", log);
        Assert.Equal(-30, Level("SFX"));
        Assert.Equal(-40, Level("Voice"));
        Assert.Equal(-55, Level("Master"));

        Play.Run("click MainMenu.MuteMusic", "click MainMenu.MuteSFX", "click MainMenu.MuteVoice", "frames 5");
        Assert.Equal(-80, Level("Music"));
        Assert.Equal(-80, Level("SFX"));
        Assert.Equal(-80, Level("Voice"));

        // Unmuting music brings back the slider's -20 at once, and five more frames leave it there
        // while the other channels stay muted.
        Play.Run("click MainMenu.MuteMusic");
        Assert.Equal(-20, Level("Music"));
        Play.Run("frames 5");
        Assert.Equal(-20, Level("Music"));
        Assert.Equal(-80, Level("SFX"));
    }

    [Fact]
    public void TheNameIsSavedAndPutBackButABlankOneLeavesTheBox()
    {
        Play.Start("text NameBox Ann");
        Assert.Equal("Ann", PlayerPrefs.GetString(PlayerName.prefsKey));

        // Reloading the menu scene and opening the play panel shows the saved name in the box.
        Play.Run("scene 0", "click MainMenu.OnPlayButton", "frames 20");
        Assert.Equal("Ann", Play.Find("NameBox").GetComponent<InputField>().text);

        // After a blank entry the box shows "Player" once the menu is reloaded.
        Play.Run("text NameBox ", "scene 0", "click MainMenu.OnPlayButton", "frames 20");
        Assert.Equal("Player", Play.Find("NameBox").GetComponent<InputField>().text);
    }

    [Fact]
    public void TheControlsScreenPagesBothWaysWithTheWrapAndReturns()
    {
        Play.Start("click MainMenu.OnControlsButton", "frames 2");
        Image picture = Play.Find("ControlsMenu").GetComponent<Image>();
        Assert.Equal("Controls1", picture.sprite.name);

        // Stepping back from the first page wraps to the third, and two steps forward go from the
        // third to the first, then to the second.
        Play.Run("click ControlsMenu.PreviousButton");
        Assert.Equal("Controls3", picture.sprite.name);
        Play.Run("click ControlsMenu.NextButton", "click ControlsMenu.NextButton");
        Assert.Equal("Controls2", picture.sprite.name);

        Play.Run("click ControlsMenu.ReturnToMenuButton", "frames 2");
        Assert.Equal(0, Host.activeScene);
        Assert.NotNull(Play.Find("MainPanel"));
    }
}
