/*
 * Linear tutorial. STATE_0 circles cell (0,3) with the avatar raised. Play moves to STATE_1, which
 * circles the MirrorArrowDetonator in the toolbar, and a second press unfreezes input for play in
 * STATE_2. LevelComplete enters STATE_3, whose delayed screen circles cell (2,3), and Play there
 * calls NextLevel.
 */
using UnityEngine;
using InputHelper;


public class TutorialScript_Stage4_Level2 : TutorialScript
{

    enum States
    {
        STATE_0 = 0,
        STATE_1,
        STATE_2,
        STATE_3
    }
    /// <summary>
    /// Starts at STATE_0. Only GoToState writes it.
    /// </summary>
    States state;

    /// <summary>
    /// Passed to AddDelegate by STATE_3. It circles (2,3) and turns on the Play button that
    /// PlayButtonPressed needs for NextLevel.
    /// </summary>
    public void State3()
    {
        tutorial.SetAvatar(true);
        tutorial.TurnOffCounters();
        tutorial.TurnOnCurtains();
        tutorial.SetAvatarPosition(0, 160, true);
        tutorial.SetPlayButton(true);

        tutorial.SetText("TUTORIAL_S4_L2_03");
        tutorial.SetCircleOnBoardCell(2, 3, 1f, false);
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
                
                tutorial.SetAvatarPosition(0, 160, true);
                tutorial.SetPlayButton(true);

                tutorial.SetText("TUTORIAL_S4_L2_01");
                tutorial.SetCircleOnBoardCell(0, 3, 1f, false);

                break;
            case States.STATE_1:
                // Input stays frozen from STATE_0. Only the text and the circled target change.
                tutorial.SetText("TUTORIAL_S4_L2_02");
                
                tutorial.SetCircleOnToolbarElement(DetonatorType.MirrorArrowDetonator, 1f, false);
                
                break;
            case States.STATE_2:
                // Hides the Play button. PlayButtonPressed has no STATE_2 case, so play ends only
                // through LevelComplete.
                tutorial.UnfreezeInput();
                tutorial.SetAvatar(false);
                tutorial.TurnOnCounters();
                tutorial.TurnOffCurtains();
                tutorial.SetPlayButton(false);
                break;
            case States.STATE_3:
                tutorial.FreezeInput();
                tutorial.AddDelegate(this.State3, 1f);
                break;
        }
        Debug.Log("Tutorial. New State = " + n);
        this.state = n;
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
}
