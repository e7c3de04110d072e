/*
 * The front end and pausing, played through the start: menus, level choice, loading a level,
 * going back to the front end, and the pause menu of the race and the pause screen of the shop.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// Every test here gets a new instance, so the GameTest constructor gives it a fresh Player, a new
/// PlayerPrefs file and the same random seed before the first step runs.
/// </summary>
public class MenuTests : GameTest
{
    [Fact]
    public void ShowMenuOpensOneMenuAndOnlyItTakesInput()
    {
        // Opening the practice screen should also close the main menu, which is checked through
        // both screens' IsOpen flags.
        p.Do("click Btn_Practice");

        Assert.True(Get<Animator>("PracticeScreen").GetBool("IsOpen"));
        Assert.False(Get<Animator>("MainMenuScreen").GetBool("IsOpen"));
        // Besides the animator flags, the closed screen must stop blocking raycasts, so that a
        // click meant for the open screen cannot land on the one behind it.
        Assert.True(Get<CanvasGroup>("PracticeScreen").interactable);
        Assert.False(Get<CanvasGroup>("MainMenuScreen").blocksRaycasts);
        // The clip still loaded on the audio source is the last sound played, so this shows the
        // button played the click sound.
        Assert.Same(GM.IM.click_snd, GM.IM.audioSource.clip);
    }

    [Fact]
    public void PracticePlayLoadsTheChosenLevelAndTestquitReturns()
    {
        p.Do("click Btn_Practice");
        p.Do("click Btn_Level2");
        // The selection label shows the chosen level number before Play is pressed.
        Assert.Equal("2", Text("selLabel"));

        p.Do("click Btn_Play");
        Assert.Equal("Race", SceneManager.GetActiveScene().name);
        Assert.False(Find("FrontPanel").activeSelf);
        // Being in the race scene does not set inScene.
        Assert.False(GM.inScene);

        p.Do("click Btn_Testquit");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        // A single GameManager after the return means the front end did not add a second one
        // beside the one that carried over.
        Assert.Single(Object.FindObjectsOfType<GameManager>());
        Assert.True(Find("FrontPanel").activeSelf);
        Assert.False(Find("Loading").activeSelf);
        Assert.True(Get<Animator>("MainMenuScreen").GetBool("IsOpen"));
        Assert.False(Get<Animator>("PracticeScreen").GetBool("IsOpen"));
    }

    [Fact]
    public void MaxQuitAsksThePlayerToStop()
    {
        p.Do("click Btn_Quit");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void PKeyAndPauseButtonPauseAndResumeTheRace()
    {
        Play(2);
        // Pausing is checked by the pause root showing and by timeScale dropping to 0.
        p.Do("key P");
        Assert.True(Find("PauseRoot").activeSelf);
        Assert.Equal(0f, Time.timeScale);

        p.Do("click Btn_Unpause");
        Assert.False(Find("PauseRoot").activeSelf);
        Assert.Equal(1f, Time.timeScale);

        p.Do("click Btn_PauseToggle");
        p.Do("click Btn_FrontEnd");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        // Leaving through the front-end button while paused must still put timeScale back to 1, or
        // the front end and the next level would start frozen.
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ShopPauseSwapsTheMenuForThePauseScreen()
    {
        Play(1);
        p.Do("click Btn_Pause");
        // In the shop, pausing swaps the scene menu for the pause screen instead of using the
        // race's PauseRoot.
        Assert.True(Find("PauseScreen").activeSelf);
        Assert.False(Find("SceneMenu").activeSelf);
        Assert.Equal(0f, Time.timeScale);

        p.Do("click Btn_Resume");
        Assert.False(GM.IM.isPaused);
        Assert.True(Find("SceneMenu").activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }
}
