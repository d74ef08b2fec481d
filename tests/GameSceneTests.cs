/*
 * Drives the tic-tac-toe website scene with World's host commands and checks the board, button
 * locking, the side panels and video steppers, the board tree built from a data file, and the
 * switch to and from the training scene. Board and Locked turn the scene's squares into a string
 * and a flag, so each assertion checks the whole state at once. Play has the AI open the game and
 * then answers each AI move in turn. Each test starts with Load, which clears the log and runs one
 * frame.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static World;

public class GameSceneTests
{
    /// <summary>
    /// Reads the texts of Square0 to Square8 in order and turns an empty text into '.', so the
    /// index in the string is the square number; an AI X at 0 and a player O at 4 give "X...O....".
    /// </summary>
    static string Board() => string.Concat(Enumerable.Range(0, 9).Select(i => Text($"Square{i} Text") is var t && t == "" ? "." : t));

    /// <summary>
    /// Holds only when all nine squares and AIBtn are disabled, which is the state expected once a
    /// game has ended.
    /// </summary>
    static bool Locked() => Enumerable.Range(0, 9).All(i => !Find<Button>("Square" + i).interactable) && !Find<Button>("AIBtn").interactable;

    /// <summary>
    /// The AI opens, then the player answers each AI move with the next square in the list.
    /// </summary>
    static void Play(params int[] squares)
    {
        Do("click AIBtn");
        // Starts at 1 because the AI's opening mark must appear before the first player move; each
        // answered move then adds two marks, the player's and the AI's reply, so Play(4, 2, 6)
        // waits for 1, 3 and then 5 marks.
        int marks = 1;
        foreach (int square in squares)
        {
            WaitFor(() => Board().Count(c => c != '.') == marks, 3);
            // One more frame after the mark appears, so the button label has updated before it is
            // checked.
            Engine.Frame();
            Assert.Equal("YOUR\nMove", Label("AIBtn"));
            Do("click Square" + square);
            // A square that has been taken must no longer accept clicks.
            Assert.False(Find<Button>("Square" + square).interactable);
            marks += 2;
        }
    }

    [Fact]
    public void PlayerBeatsTheAiAndRestarts()
    {
        Load("TTT_WebsiteScene");
        // The player's O marks at 4, 2 and 6 complete the diagonal before the AI can finish a
        // line.
        Play(4, 2, 6);
        Assert.Equal("XXOXO.O..", Board());
        Assert.Equal("AI LOST", Text("statusText"));
        Assert.True(Locked());

        // Restart clears every square and puts AIBtn back to its opening label.
        Do("click RestartBtn");
        Assert.Equal(".........", Board());
        Assert.True(Find<Button>("AIBtn").interactable);
        Assert.Equal("START\nGAME", Label("AIBtn"));

        // A second square clicked before the AI's reply is not taken.
        Do("click AIBtn");
        WaitFor(() => Board() == "X........", 3);
        Engine.Frame();
        Do("click Square4", "click Square5");
        // Waits until the AI's reply changes the board, then runs 1.5 more seconds so that a late
        // mark at square 5 would still show up.
        WaitFor(() => Board() != "X...O....", 3);
        Engine.Run(1.5f);
        Assert.Equal("XX..O....", Board());
    }

    [Fact]
    public void GameEndsOnTheAisLineOrAFullBoard()
    {
        Load("TTT_WebsiteScene");
        // With the player at 8 and 7, the AI completes the top row 0-1-2; the third AI move comes
        // after Play returns, so the test waits on the status instead.
        Play(8, 7);
        WaitFor(() => Text("statusText") == "AI WON", 3);
        Assert.Equal("XXX....OO", Board());
        Assert.True(Locked());

        Do("click RestartBtn");
        // Four player moves plus five AI moves fill all nine squares with no line.
        Play(1, 3, 6, 8);
        WaitFor(() => Text("statusText") == "TIED", 3);
        Assert.Equal("XOXOXXOXO", Board());
        Assert.True(Locked());
    }

    [Fact]
    public void SidePanelsAndVideoSteppers()
    {
        Load("TTT_WebsiteScene");
        // Opening the left panel removes the main title, the left button and the
        // BackToTrainingBtn.
        Do("click LeftBtn");
        VideoPlayer batches = Find<VideoPlayer>("vp1");
        Assert.True(Find("LeftPanel") != null && Find("MainTitle") == null && Find("LeftBtn") == null && Find("BackToTrainingBtn") == null);
        Do("click startBtn");
        Assert.EndsWith("TTT_b0.mp4", batches.url);
        Assert.True(batches.isPlaying);
        // Run under a German locale, the file name still reads "0.5" with a dot, so the batch
        // number is written the same way in every culture.
        DoWithDecimalComma("click nextBtn");
        Assert.EndsWith("TTT_b0.5.mp4", batches.url);
        // Seven more half steps stop at 3.5, where nextBtn is removed.
        for (int i = 0; i < 7; i++)
            Do("click nextBtn");
        Assert.EndsWith("TTT_b3.5.mp4", batches.url);
        Assert.Equal("BATCH 3.5", Text("BatchText"));
        Assert.Null(Find("nextBtn"));
        Do("click prevBtn", "click nextBtn");
        Assert.EndsWith("TTT_b3.5.mp4", batches.url);
        Do("click prevBtn", "click prevBtn");
        Assert.EndsWith("TTT_b2.5.mp4", batches.url);
        // Six more backward steps from 2.5 stop at 0, where prevBtn is removed.
        for (int i = 0; i < 6; i++)
            Do("click prevBtn");
        Assert.EndsWith("TTT_b0.mp4", batches.url);
        Assert.Equal("BATCH 0", Text("BatchText"));
        Assert.Null(Find("prevBtn"));
        Do("click CloseLeftBtn");
        Assert.True(Find("LeftPanel") == null && Find("MainTitle") != null && Find("LeftBtn") != null);

        Do("click RightBtn1", "click StartAnimBtn");
        VideoPlayer flow = Find<VideoPlayer>("vp2");
        Assert.EndsWith("TTT-flow.mp4", flow.url);
        Assert.True(flow.isPlaying);
        // StartAnimBtn swaps its label and colour together with the video state: Stop and redClr
        // while the flow video plays, Start and blueClr once it is paused.
        Assert.Equal(("Stop", Find<TicMgr>("TicMgr").redClr), (Label("StartAnimBtn"), Find<Image>("StartAnimBtn").color));
        Do("click StartAnimBtn");
        Assert.False(flow.isPlaying);
        Assert.Equal(("Start", Find<TicMgr>("TicMgr").blueClr), (Label("StartAnimBtn"), Find<Image>("StartAnimBtn").color));
        Do("click CloseRightBtn1", "click RightBtn2");
        Assert.True(Find("RightPanel2") != null && Find("RightBtn1") == null && Find("MainTitle") == null);
        Do("click CloseRightBtn2");
        Assert.True(Find("RightPanel2") == null && Find("MainTitle") != null);
    }

    [Fact]
    public void BoardTreeHangsEachBoardUnderItsParents()
    {
        Load("TTT_WebsiteScene");
        // The canvas holds one root board, named for nine empty cells.
        Transform root = Find("PanelCanvas").transform;
        Assert.Equal(new[] { "000000000" }, root.Cast<Transform>().Select(t => t.name));
        Transform empty = root.GetChild(0);
        Assert.Equal(2 + 9, empty.childCount);
        string[] lines = Resources.Load<TextAsset>("datafile").text.Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
        // The first line of the data file is skipped as a header.
        foreach (string line in lines.Skip(1))
        {
            TTT_Row row = new TTT_Row(line);
            GameObject board = Find(row.name);
            Assert.NotNull(board);
            Assert.Equal(row.tag, board.transform.GetChild(1).GetComponent<TMP_Text>().text);
            TTT_Row parent = new TTT_Row(lines.Single(l => new TTT_Row(l).name == board.transform.parent.name));
            // Each board has exactly one more filled cell than its parent and keeps every one of
            // the parent's filled values, so it sits one move below its parent.
            Assert.Equal(parent.fillValues.Count(v => v != 0) + 1, row.fillValues.Count(v => v != 0));
            Assert.All(Enumerable.Range(0, 9).Where(i => parent.fillValues[i] != 0), i => Assert.Equal(parent.fillValues[i], row.fillValues[i]));
            Image[] cells = board.transform.GetChild(0).Cast<Transform>().Select(t => t.GetComponent<Image>()).ToArray();
            for (int i = 0; i < 9; i++)
                Assert.Equal(row.fillValues[i] == 3 ? "X_Image" : row.fillValues[i] == -1 ? "O_Image" : null, cells[i].sprite?.name);
        }
        Assert.NotNull(Find("-13-1-1333-13"));

        // Clicking the root board hides its subtree, and clicking it again brings the subtree
        // back.
        Do("click 000000000");
        Assert.Null(Find("300000000"));
        Do("click 000000000");
        Assert.NotNull(Find("300000000"));
    }

    [Fact]
    public void PlayGameAndBackToTrainingChangeScenes()
    {
        Load("T5_Scene");
        Do("click StartButton");
        // Called directly so the Play Game button appears without a training run.
        Find<UI_Manager>("UI_Manager").ShowPlayGameButton();
        Do("click PlayGameButton");
        Assert.Equal("TTT_WebsiteScene", Engine.Scene);
        Assert.NotNull(Find("TicMgr"));
        Assert.Null(Find("StartButton"));

        // Returning to training leaves StartButton usable and the pre-training panel shown.
        Do("click BackToTrainingBtn");
        Assert.Equal("T5_Scene", Engine.Scene);
        Assert.True(Find<Button>("StartButton").interactable);
        Assert.True(Find("PreTrainPanel").activeSelf);
    }
}
