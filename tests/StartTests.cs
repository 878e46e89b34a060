/*
 * Checks what a launch shows first: the tutorial until its flag is set, then the gallery, and
 * clearing local state, which takes effect only in the editor.
 */
using System.IO;
using DALTETEC.Photobomb.Data;
using DALTETEC.Photobomb.UI;
using UnityEngine;
using ValroRa.Data;
using Xunit;

public class StartTests : Harness
{
    [Fact]
    public void FirstRunShowsTheTutorialLaterRunsTheGallery()
    {
        Start();
        Assert.IsType<TutorialScreen>(Top);

        SkipTutorial();
        Start();
        Assert.IsType<PhotoGalleryScreen>(Top);
    }

    [Fact]
    public void TapOnTheCoachMarkCompletesTheTutorialAndOpensTheGallery()
    {
        Start();
        var coachMark = RunUntilPresented<CoachMark>();
        Assert.Equal(Localization.LocalizedString("tutorial_message"), coachMark.Message.text);
        Assert.StartsWith("Kies een historische foto", coachMark.Message.text);

        Input.Press(new Vector3(500f, 900f, 0f));
        RunUntilPresented<PhotoGalleryScreen>();
        // Unity's overloaded == makes a destroyed component equal null, so this confirms the coach
        // mark was destroyed.
        Assert.True(coachMark == null);
        Assert.True(Local.Flags.UserCompletedTutorial);
    }

    [Fact]
    public void ClearLocalStateInTheEditorRemovesDatabaseAssetsAndPrefs()
    {
        Start();
        RunUntil(() => CachedAssets().Length == 6);
        SkipTutorial();

        Start(configure: app => app.ClearLocalState = true);
        Assert.IsType<PhotoGalleryScreen>(Top);
        // Outside the editor the flag is ignored and the six cached assets stay.
        Assert.Equal(6, CachedAssets().Length);

        Application.isEditor = true;
        Start(configure: app => app.ClearLocalState = true);
        Assert.IsType<TutorialScreen>(Top);
        Assert.Empty(CachedAssets());
        Assert.Empty(LocalPhotos());
        // Its absence shows the prefs file was removed along with the rows and assets.
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt")));
    }
}
