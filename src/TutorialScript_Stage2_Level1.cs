/*
 * Teaches placing a circle detonator on cell (2,1). After the intro, Play leads to STATE_1, which
 * circles the CircleDetonator in the toolbar, and a toolbar item starting to blink opens the board
 * in STATE_2. A CircleDetonator dropped on (2,1) advances to STATE_3. An ArrowDetonator dropped
 * there is refused and returns to STATE_1. Two Play presses then let the level be played, and
 * LevelComplete leads to a closing screen whose Play press calls NextLevel.
 */
using UnityEngine;
using InputHelper;


public class TutorialScript_Stage2_Level1 : TutorialScript
{

    enum States
    {
        STATE_0 = 0,
        STATE_1,
        STATE_2,
        STATE_3,
        STATE_4,
        STATE_5,
        STATE_6
    }
    /// <summary>
    /// Starts at STATE_0 (value 0). Only GoToState writes it.
    /// </summary>
    States state;
    
    /// <summary>
    /// Screen shown after the correct placement. It circles a 3x3 block (x 1 to 3, y 0 to 2) and
    /// turns on the Play button that takes STATE_3 to STATE_4.
    /// </summary>
    public void State3()
    {
        tutorial.TurnOnCurtains();
        {
            int[] inds = {1,0,
                          2,0,
                          3,0,
                          1,1,
                          2,1,
                          3,1,
                          1,2,
                          2,2,
                          3,2 };
            
            tutorial.SetCircleOnBoardCells(inds, 1f, false);
        }

        tutorial.SetAvatar(true);
        tutorial.TurnOffCounters();

        tutorial.SetText("TUTORIAL_S2_L1_03");
        tutorial.SetPlayButton(true);
        tutorial.SetAvatarPosition(0, -160, true);
    }

    /// <summary>
    /// Closing screen passed to AddDelegate from STATE_6. Its Play button is what lets
    /// PlayButtonPressed reach NextLevel.
    /// </summary>
    public void State6()
    {
        tutorial.TurnOnCurtains();

        tutorial.SetAvatar(true);
        tutorial.TurnOffCounters();

        tutorial.SetText("TUTORIAL_S2_L1_05");
        tutorial.SetPlayButton(true);
        tutorial.SetAvatarPosition(0, 0, true);
    }
    
    private void GoToState(States n)
    {
        switch (n)
        {
            case States.STATE_0:
                tutorial.TurnOnKeyIcons();
                tutorial.FreezeInput();
                
                tutorial.TurnOnCurtains();
                tutorial.TurnOffCounters();
                
                tutorial.SetAvatar(true);
                tutorial.SetText("TUTORIAL_S2_L1_01");
                tutorial.SetPlayButton(true);
                tutorial.SetAvatarPosition(0, 0, true);
                break;
            case States.STATE_1:
                tutorial.UnfreezeInput();
                tutorial.SetText("TUTORIAL_S2_L1_02");
                tutorial.SetAvatar(true);
                tutorial.SetPlayButton(false);
                // Circles the CircleDetonator. This state can be entered again after a wrong
                // ArrowDetonator placement.
                tutorial.SetCircleOnToolbarElement(DetonatorType.CircleDetonator, 1f, true);
                tutorial.TurnOffCounters();
                break;
            case States.STATE_2:
                tutorial.UnfreezeInput();
                tutorial.SetAvatar(false);
                tutorial.TurnOffCurtains();
                tutorial.TurnOnCounters();
                // Clears the toolbar circle set in STATE_1 before the board is used.
                tutorial.SetCircleOff();
                break;
            case States.STATE_3:
                tutorial.FreezeInput();
                // Input is frozen at once, and the screen itself is built later by State3 through
                // AddDelegate.
                tutorial.AddDelegate(this.State3, 1.5f);
                break;
            case States.STATE_4:
                tutorial.FreezeInput();
                tutorial.SetAvatar(true);
                tutorial.SetText("TUTORIAL_S2_L1_04");
                tutorial.SetPlayButton(true);
                tutorial.SetAvatarPosition(0, -160, true);
                break;
            case States.STATE_5:
                tutorial.UnfreezeInput();
                tutorial.SetAvatar(false);
                tutorial.TurnOffCurtains();
                tutorial.TurnOnCounters();
                break;
            case States.STATE_6:
                tutorial.FreezeInput();
                tutorial.AddDelegate(this.State6, 1f);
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
    /// Checks only the state, not the type, so any toolbar item that starts blinking in STATE_1
    /// opens the board.
    /// </summary>
    public override void DetonatorInToolbarStartBlinking( DetonatorType type )
    {
        if( state == States.STATE_1)
            GoToState(States.STATE_2);
    }

    /// <summary>
    /// STATE_1, STATE_2 and STATE_5 ignore Play. They end through the toolbar, board or
    /// LevelComplete callbacks.
    /// </summary>
    public override void PlayButtonPressed()
    {
        switch (state)
        {
            case States.STATE_0:
                GoToState(States.STATE_1);
                break;
            case States.STATE_3:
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

    /// <summary>
    /// Filters only placements aimed at (2,1) during STATE_2. A CircleDetonator is accepted and
    /// moves to STATE_3. An ArrowDetonator is refused and moves back to STATE_1 so the hint is
    /// shown again. Any other type, cell or state returns true.
    /// </summary>
    public override bool DetonatorEnterOnBoardField(int sourceX, int sourceY, DetonatorType type,
            Directions direction, int targetX, int targetY)
    {
        if((state == States.STATE_2) && 
            (targetX == 2)&&(targetY == 1) )
        {
            if (type == DetonatorType.CircleDetonator)
            {
                GoToState(States.STATE_3);
                return true;
            }
            else if (type == DetonatorType.ArrowDetonator)
            {
                GoToState(States.STATE_1);
                return false;
            }

        }

        return true;

    }

    /// <summary>
    /// withBonus is unused, and completion always leads to STATE_6.
    /// </summary>
    public override void LevelComplete(bool withBonus)
    {
        GoToState(States.STATE_6);
    }
}
