/*
 * Shows two intro screens before play. STATE_0 shows the first text. Play leads to STATE_1, which
 * changes the text, lowers the avatar and circles cell (2,1). A second press enters STATE_2, which
 * unfreezes input and clears the circle. LevelComplete enters STATE_3, and Play there calls
 * NextLevel.
 */
using UnityEngine;
using InputHelper;


public class TutorialScript_Stage3_Level1 : TutorialScript
{

    enum States
    {
        STATE_0 = 0,
        STATE_1,
        STATE_2,
        STATE_3
    }
    /// <summary>
    /// Starts at STATE_0. Only GoToState sets it.
    /// </summary>
    States state;

    /// <summary>
    /// Closing screen passed to AddDelegate by STATE_3. It turns on the Play button that
    /// PlayButtonPressed needs to reach NextLevel.
    /// </summary>
    public void State3()
    {
        tutorial.SetAvatar(true);
        tutorial.TurnOffCounters();
        tutorial.TurnOnCurtains();
        tutorial.SetAvatarPosition(0, 0, true);
        tutorial.SetPlayButton(true);

        tutorial.SetText("TUTORIAL_S3_L1_03");
    }

    private void GoToState(States n)
    {
        switch (n)
        {
            case States.STATE_0:
                tutorial.TurnOnKeyIcons();
                tutorial.FreezeInput();
                tutorial.SetAvatar(true);
                
                tutorial.TurnOffCounters();
                tutorial.TurnOnCurtains();
                
                tutorial.SetAvatarPosition(0, 0, true);
                tutorial.SetPlayButton(true);

                tutorial.SetText("TUTORIAL_S3_L1_01");
                break;
            case States.STATE_1:
                // Input stays frozen from STATE_0. This state only swaps the text, the avatar
                // position and the circle.
                tutorial.SetText("TUTORIAL_S3_L1_02");
                tutorial.SetAvatarPosition(0, -160, true);
                tutorial.SetCircleOnBoardCell(2,1, 1f, true);
                break;
            case States.STATE_2:
                tutorial.SetAvatar(false);
                tutorial.UnfreezeInput();
                tutorial.TurnOnCounters();
                tutorial.TurnOffCurtains();
                // Removes the cell circle set in STATE_1 before the board is played.
                tutorial.SetCircleOff();
                break;
            case States.STATE_3:
                tutorial.FreezeInput();
                tutorial.AddDelegate(this.State3, 1f);
                break;
        }
        Debug.Log("Tutorial. New State = " + n);
        this.state = n;
    }

    public override void PlayButtonPressed()
    {
        switch (state)
        {
            case States.STATE_0:
                GoToState(States.STATE_1);
                break;
            case States.STATE_1:
                GoToState(States.STATE_2);
                break;
            case States.STATE_3:
                tutorial.NextLevel();
                break;
        }
    }

    public override void StartTutorial(Tutorial tutorial)
    {
        this.tutorial = tutorial;
        GoToState(States.STATE_0);
    }


    /// <summary>
    /// withBonus is ignored.
    /// </summary>
    public override void LevelComplete(bool withBonus)
    {
        GoToState(States.STATE_3);
    }

}
