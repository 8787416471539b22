/*
 * Teaches the arrow detonator with a branching state machine. The intro circles the
 * ArrowDetonator, and Play opens the board in STATE_1. An ArrowDetonator placed on (2,4) freezes
 * input in STATE_2a, and cell (2,0) lighting up brings a delayed explanation in STATE_2b. A
 * StarDetonator placed there is refused and shows STATE_3, whose Play press returns to STATE_1.
 * From STATE_2b, two presses pass through STATE_4 to STATE_5. LevelComplete then leads to STATE_6
 * and NextLevel.
 */
using UnityEngine;
using InputHelper;


public class TutorialScript_Stage4_Level1 : TutorialScript
{

    enum States
    {
        STATE_0 = 0,
        STATE_1,
        STATE_2a,
        STATE_2b,
        STATE_3,
        STATE_4,
        STATE_5,
        STATE_6
    }
    /// <summary>
    /// Starts at STATE_0. STATE_2a and STATE_2b form the branch taken after a correct placement.
    /// </summary>
    States state;

    /// <summary>
    /// Delayed screen for STATE_2b. It circles cell (2,0), the cell whose lighting up led here.
    /// </summary>
    public void State2b()
    {
        tutorial.SetAvatar(true);
        tutorial.TurnOffCounters();
        tutorial.TurnOnCurtains();
        tutorial.SetAvatarPosition(0, 0, true);
        tutorial.SetPlayButton(true);

        tutorial.SetText("TUTORIAL_S4_L1_02");

        tutorial.SetCircleOnBoardCell(2,0, 1f, false);
    }

    /// <summary>
    /// Closing screen passed to AddDelegate by STATE_6. Its Play button leads to NextLevel.
    /// </summary>
    public void State6()
    {
        tutorial.SetAvatar(true);
        tutorial.TurnOffCounters();
        tutorial.TurnOnCurtains();
        tutorial.SetAvatarPosition(0, 0, true);
        tutorial.SetPlayButton(true);

        tutorial.SetText("TUTORIAL_S4_L1_04");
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

                tutorial.SetText("TUTORIAL_S4_L1_01");
                tutorial.SetCircleOnToolbarElement(DetonatorType.ArrowDetonator, 1f, false);

                break;
            case States.STATE_1:
                tutorial.UnfreezeInput();
                tutorial.SetAvatar(false);
                tutorial.TurnOnCounters();
                tutorial.TurnOffCurtains();
                tutorial.SetPlayButton(false);
                break;
            case States.STATE_2a:
                // Only freezes input. This state is left only when FieldLightenUp reports cell
                // (2,0).
                tutorial.FreezeInput();
                
                break;
            case States.STATE_2b:
                tutorial.FreezeInput();
                tutorial.AddDelegate(this.State2b, 1f);
                break;
            // Screen for a wrong choice, shown at once without AddDelegate. Play from here returns
            // to STATE_1 for another try.
            case States.STATE_3:
                tutorial.FreezeInput();
                tutorial.SetAvatar(true);
                tutorial.TurnOffCounters();
                tutorial.TurnOnCurtains();
                tutorial.SetAvatarPosition(0, 0, true);
                tutorial.SetPlayButton(true);
                tutorial.SetText("TUTORIAL_S4_L1_05");

                break;
            case States.STATE_4:
                // Input stays frozen from STATE_2b, and only the text changes before the next Play
                // press.
                tutorial.SetText("TUTORIAL_S4_L1_03");
                break;
            case States.STATE_5:
                tutorial.UnfreezeInput();
                tutorial.SetAvatar(false);
                tutorial.TurnOnCounters();
                tutorial.TurnOffCurtains();
                tutorial.SetPlayButton(false);
                break;
            case States.STATE_6:
                tutorial.FreezeInput();
                tutorial.AddDelegate(this.State6, 1f);
                break;
            
        }
        Debug.Log("Tutorial. New State = " + n);
        this.state = n;
    }

    /// <summary>
    /// STATE_1, STATE_2a and STATE_5 ignore Play. They end through the board callbacks or
    /// LevelComplete.
    /// </summary>
    public override void PlayButtonPressed()
    {
        switch (state)
        {
            case States.STATE_0:
                GoToState(States.STATE_1);
                break;
            case States.STATE_3:
                GoToState(States.STATE_1);
                break;
                case States.STATE_2b:
                 GoToState(States.STATE_4);
                 break;
                case States.STATE_4:
                GoToState(States.STATE_5);
                 break;
                 case States.STATE_6:
                tutorial.NextLevel();
                 break;
                  
        }
    }

    public override void StartTutorial(Tutorial tutorial)
    {
        this.tutorial = tutorial;
        GoToState(States.STATE_0);
    }

    public override void LevelComplete(bool withBonus)
    {
        GoToState(States.STATE_6);
    }


    /// <summary>
    /// Filters only placements aimed at (2,4) during STATE_1. An ArrowDetonator is accepted and
    /// moves to STATE_2a. A StarDetonator is refused and moves to STATE_3. Any other type, cell or
    /// state returns true.
    /// </summary>
    public override bool DetonatorEnterOnBoardField(int sourceX, int sourceY, DetonatorType type,
            Directions direction, int targetX, int targetY)
    {
        if((state == States.STATE_1) && 
            (targetX == 2)&&(targetY == 4) )
        {
            if (type == DetonatorType.ArrowDetonator)
            {
                GoToState(States.STATE_2a);
                return true;
            }
            else if (type == DetonatorType.StarDetonator)
            {
                GoToState(States.STATE_3);
                return false;
            }

        }

        return true;

    }

    /// <summary>
    /// In STATE_2a, cell (2,0) lighting up moves to STATE_2b. Other cells and states are ignored.
    /// </summary>
    public override void FieldLightenUp(int x, int y)
    {
        if((state == States.STATE_2a) && 
            (x == 2)&&(y == 0) )
            GoToState(States.STATE_2b); 
    }

}
