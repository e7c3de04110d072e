/*
 * The track editor, played through the start: the start piece, pieces placed only where the
 * picker finds free cells, closing the loop, remove and clear, the saved layout, and a customer
 * driving on the closed track.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TrackTests : GameTest
{
    public TrackTests()
    {
        Play(1);
        p.Do("click Btn_TrackEd");
        p.Do("mouse cell 1 1 left");
    }

    /// <summary>Start at cell 1 1 heading +z, then right, right, straight, right, right back onto it.</summary>
    void Loop()
    {
        p.Do("click Btn_TrackStart");
        foreach (string turn in new[] { "Btn_Right", "Btn_Right", "Btn_Straight", "Btn_Right", "Btn_Right" })
        {
            p.Do("click " + turn);
            p.Do("click Btn_TrackPlace");
        }
    }

    [Fact]
    public void PiecesGoOnFreeCellsAndRemoveAndClearTakeThemOff()
    {
        p.Do("click Btn_TrackStart");
        Assert.Equal("cell 1 1", GM.TINV.titems.Single().TPartName);
        Assert.True(Find("PartGrp").activeSelf);
        p.Do("click Btn_TrackPlace");
        Assert.Equal(new[] { "cell 1 1", "cell 1 2" }, GM.TINV.titems.Select(t => t.TPartName));
        Assert.Equal(2, Find("TrackList").transform.childCount);

        // From cell 1 3 the picker's far probe finds no cell ahead, so nothing is placed.
        p.Do("click Btn_TrackPlace");
        Assert.Equal(2, GM.TINV.titems.Count);

        p.Do("click Btn_Remove");
        Assert.Single(GM.TINV.titems);
        p.Do("click Btn_ClearTrack");
        Assert.Empty(GM.TINV.titems);
        Assert.True(Find("StartGrp").activeSelf);
    }

    [Fact]
    public void ClosingTheLoopEndsTheTrackAndTheLayoutIsRestored()
    {
        Loop();
        Assert.Equal(6, GM.TINV.titems.Count);
        Assert.Equal(1, GM.TINV.endTrack);
        p.Do("click Btn_TrackPlace");
        Assert.Equal(6, GM.TINV.titems.Count);

        p = new Player(System.IO.TextWriter.Null);
        Assert.Equal(6, GM.TINV.titems.Count);
        Assert.Equal(1, GM.TINV.endTrack);
        Play(1);
        p.Do("click Btn_TrackEd");
        Assert.Equal(6, GM.TINV.transform.childCount);
    }

    [Fact]
    public void ClearReopensAClosedTrack()
    {
        Loop();
        p.Do("click Btn_ClearTrack");
        Assert.Equal(0, GM.TINV.endTrack);
        Assert.Equal(0, PlayerPrefs.GetInt("endTrack"));
        p.Do("click Btn_TrackStart");
        p.Do("click Btn_TrackPlace");
        Assert.Equal(2, GM.TINV.titems.Count);
    }

    [Fact]
    public void CustomerDrivesOnTheClosedTrackThenLeaves()
    {
        Loop();
        p.Do("click Btn_CloseAll");
        Customer driver = null;
        for (int i = 0; i < 300 && driver == null; i++)
        {
            p.Wait(1);
            driver = Object.FindObjectsOfType<Customer>().FirstOrDefault(c => c.driving);
        }
        Assert.Equal(GM.TINV.titems[0].PartPos, driver.myCar.transform.position);

        p.Wait(driver.trackTime);
        Assert.True(driver.myCar == null);
        Assert.Equal(Customer.CusState.Exit, driver.cusState);
    }
}
