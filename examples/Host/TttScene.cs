/*
 * Builds the game scene. It makes a grid prefab whose TTT_Box holds nine cell images and a click
 * handler, and a TicMgr with nine clickable squares. It also adds root buttons for starting and
 * restarting, and TicUI's left and right panels with their buttons and video players. Buttons are
 * bound to TicMgr and TicUI methods, and Wire fills the remaining fields by name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Ui;

/// <summary>
/// The game scene's objects, wired as the inspector wires them; each object is named after the
/// field it fills.
/// </summary>
public static class TttScene
{
    public static void Build()
    {
        GameObject gridObj = Engine.Prefab("GridObj");
        gridObj.AddComponent<RectTransform>();
        GameObject values = Make("ValuesText", gridObj);
        // The cells are children of the object named ValuesText, while the box's ValuesText field
        // receives the array of nine Image components.
        Image[] cells = new Image[9];
        for (int i = 0; i < 9; i++)
            cells[i] = Make("Cell" + i, values).AddComponent<Image>();
        TTT_Box box = gridObj.AddComponent<TTT_Box>();
        Wire(box, "X_Image", Asset<Sprite>("X_Image"), "O_Image", Asset<Sprite>("O_Image"), "ValuesText", cells, "TagText", Text("TagText", gridObj));
        // gridObj is a prefab outside the scene, so the click command cannot find this button
        // here.
        gridObj.AddComponent<Button>().onClick.AddListener(box.ButtonClick);

        TicMgr mgr = Make("TicMgr").AddComponent<TicMgr>();
        for (int i = 0; i < 9; i++)
        {
            GameObject square = Make("Square" + i, mgr.gameObject);
            square.AddComponent<Image>();
            TicBox tb = square.AddComponent<TicBox>();
            tb.inSquare = Text("Square" + i + " Text", square);
            // tb is declared inside the loop, so each square's listener passes its own TicBox.
            square.AddComponent<Button>().onClick.AddListener(() => mgr.onMoveClick(tb));
        }
        TicUI ui = Make("TicUI").AddComponent<TicUI>();
        // A null parent makes these buttons scene roots.
        Button ai = Button("AIBtn", null, "START\nGAME", mgr.onAImoveClick);
        Button("RestartBtn", null, "RESTART", mgr.StartfromScratch);
        Wire(mgr, "StartGamePrompt", Make("StartGamePrompt"), "AIBtn", ai, "ticUI", ui);

        // leftBtn is declared before the call so the lambdas can capture it. They run only on
        // click, by which time it holds the button's object.
        GameObject leftBtn = null;
        leftBtn = Button("LeftBtn", null, "TRAINING", () => ui.openLeftPanel(leftBtn)).gameObject;
        Button rightBtn1 = Button("RightBtn1", null, "FLOW", ui.openRightPanel1);
        Button rightBtn2 = Button("RightBtn2", null, "BOARDS", ui.openRightPanel2);
        Button back = Button("BackToTrainingBtn", null, "BACK TO TRAINING", ui.GoBackToTraining);
        GameObject left = Make("LeftPanel");
        Button("CloseLeftBtn", left, "X", () => ui.closeLeftPanel(leftBtn));
        Button start = Button("startBtn", left, "START", ui.StartTraining);
        Button prev = Button("prevBtn", left, "PREVIOUS", ui.PreviousBatch);
        Button next = Button("nextBtn", left, "NEXT", ui.nextBatch);
        VidPlayer vp1 = Video("vp1", left);
        GameObject rightPanels = Make("RightPanels");
        GameObject right1 = Make("RightPanel1", rightPanels);
        Button("CloseRightBtn1", right1, "X", ui.closeRightPanel1);
        Button anim = Button("StartAnimBtn", right1, "Start", ui.StartAnim);
        VidPlayer vp2 = Video("vp2", right1);
        GameObject right2 = Make("RightPanel2", rightPanels);
        Button("CloseRightBtn2", right2, "X", ui.closeRightPanel2);
        GameObject testTextBox = Make("testTextBox");
        Wire(ui, "LeftPanel", left, "RightPanel1", right1, "RightPanel2", right2, "RightBtn1", rightBtn1.gameObject, "RightBtn2", rightBtn2.gameObject,
            "BackToTrainingBtn", back.gameObject, "MainTitle", Make("MainTitle"), "statusText", Text("statusText", null),
            "testTextBox", testTextBox, "testText", Text("testText", testTextBox), "BatchText", Text("BatchText", left),
            "startBtn", start, "prevBtn", prev, "nextBtn", next, "vp1", vp1, "vp2", vp2, "ticmgr", mgr, "StartAnimBtn", anim);

        TTT_Visualisation tree = Make("TTT_Visualisation").AddComponent<TTT_Visualisation>();
        Wire(tree, "PanelCanvas", Make("PanelCanvas").transform, "GridObj", gridObj);
    }

    /// <summary>
    /// Adds a VideoPlayer before the VidPlayer so that both share one object, and returns only the
    /// VidPlayer.
    /// </summary>
    static VidPlayer Video(string name, GameObject parent)
    {
        GameObject g = Make(name, parent);
        g.AddComponent<VideoPlayer>();
        return g.AddComponent<VidPlayer>();
    }
}
