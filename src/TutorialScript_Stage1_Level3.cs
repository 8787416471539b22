/*
 * Runs this level's tutorial as a state machine kept in the state field. Play presses move STATE_1
 * to STATE_2 to STATE_3. In STATE_3 the player may only move a detonator between cells (1,2) and
 * (4,2), and a detonator starting to blink on either cell leads to STATE_5 or STATE_6.
 * LevelComplete from any state leads to STATE_4, whose Play press calls NextLevel. Every handler
 * uses the tutorial field, which only StartTutorial assigns, so StartTutorial has to run first.
 */
using UnityEngine;
using InputHelper;


public class TutorialScript_Stage1_Level3 : TutorialScript
{

    enum States
    {
        STATE_1 = 0,
        STATE_2,
        STATE_3,
        STATE_4,
        STATE_5,
        STATE_6
    }
    /// <summary>
    /// Current step. It is STATE_1 (value 0) until the first GoToState, and every handler branches
    /// on it.
    /// </summary>
    States state;

    public void State1()
    {
        tutorial.TurnOnCurtains();
        tutorial.TurnOffCounters();

        tutorial.SetAvatar(true);
        tutorial.SetAvatarPosition(0, 260, true);
        tutorial.SetPlayButton(true);
        // Five cells written as x,y pairs, starting with (0,1) and (2,1), all circled in one call.
        int[] inds = {0,1,
                      2,1, 
                      1,2,
                      0,3,
                      2,3 };
        tutorial.SetCircleOnBoardCells(inds, 1f, false);
        tutorial.SetText("TUTORIAL_S1_L5_01");
    }

    /// <summary>
    /// Passed to AddDelegate when STATE_4 is entered. It turns the avatar and curtains back on
    /// after that case turned them off, and it shows the Play button that NextLevel needs.
    /// </summary>
    public void State4()
    {
        tutorial.TurnOnCounters();

        tutorial.SetAvatar(true);
        tutorial.SetPlayButton(true);

        tutorial.SetText("TUTORIAL_S1_L6_06");
        tutorial.TurnOnCurtains();
    }

    private void GoToState(States n)
    {
        switch (n)
        {
            case States.STATE_1:
                tutorial.TurnOffKeyIcons();
                tutorial.FreezeInput();
                tutorial.AddDelegate(State1, 0.5f);
                break;
            case States.STATE_2:
                tutorial.SetAvatar(true);
                tutorial.SetPlayButton(true);
                
                { 
                    int[] inds = {4, 1,
                              3,2,
                              4,2,
                              5,2,
                              4,3 };
                    
                    tutorial.SetCircleOnBoardCells(inds, 1f, false);
                }
                
                tutorial.SetText("TUTORIAL_S1_L6_01");
                break;
            // First state with input unfrozen. Toolbar clicking is refused, and the circled cells
            // (1,2) and (4,2) are the only pair DetonatorEnterOnBoardField accepts.
            case States.STATE_3:
                tutorial.UnfreezeInput();
                tutorial.AllowToolbarClicking(false);

                tutorial.SetAvatar(true);
                tutorial.SetPlayButton(false);
                tutorial.SetText("TUTORIAL_S1_L6_02");
                {
                    int[] inds = { 1, 2,
                               4, 2};

                    tutorial.SetCircleOnBoardCells(inds, 1f, false);
                }
               break;
                case States.STATE_4:
                tutorial.FreezeInput();
                tutorial.AddDelegate(State4, 1.5f);

                tutorial.SetAvatar(false);
                tutorial.TurnOffCurtains();
                
                break;
                // Entered after a detonator blinks at (1,2), so the circle moves to the other
                // cell, (4,2). STATE_6 does the mirror case.
                case States.STATE_5:
                tutorial.SetCircleOnBoardCell(4,2, 1f, true);
                break;
                case States.STATE_6:
                tutorial.SetCircleOnBoardCell(1,2, 1f, true);

                break;
                

        }

        // The state field changes only after the switch, so any call inside the switch that
        // re-enters this script still sees the previous state.
        Debug.Log("Tutorial. New State = " + n);
        this.state = n;
    }
    public override void StartTutorial(Tutorial tutorial)
    {
        this.tutorial = tutorial;
        GoToState(States.STATE_1);
    }

    /// <summary>
    /// Accepts a move only in STATE_3, STATE_5 or STATE_6, and only between the two cells in either
    /// direction. For example, (1,2) to (4,2) returns true, while (1,2) to (4,3), or any move in
    /// STATE_2, returns false.
    /// </summary>
    public override bool DetonatorEnterOnBoardField( int sourceX, int sourceY, DetonatorType type, 
            Directions direction, int targetX, int targetY )
    {
        if ((state == States.STATE_3) ||
            (state == States.STATE_5) ||
            (state == States.STATE_6) )
        {
            if ((sourceX == 1)&&(sourceY == 2)&&
                (targetX == 4) && (targetY == 2))
                return true;
            if ((sourceX == 4) && (sourceY == 2) &&
                (targetX == 1) && (targetY == 2))
                return true;
        
        }
        
        return false;

    }

    public override void DetonatorOnBoardStartBlinking(DetonatorType type, int x, int y)
    {
        if( (state == States.STATE_3) && (x == 1)&&(y == 2) )
            GoToState(States.STATE_5);
        else if ((state == States.STATE_3) && (x == 4) && (y == 2))
            GoToState(States.STATE_6);

    }

    /// <summary>
    /// Presses in STATE_3, STATE_5 and STATE_6 match no case and do nothing.
    /// </summary>
    public override void PlayButtonPressed()
    {
        switch (state)
        {
            case States.STATE_1:
                GoToState(States.STATE_2);
                break;
            case States.STATE_2:
                GoToState(States.STATE_3);
                break;
            case States.STATE_4:
                tutorial.NextLevel();
                break;

        }
    }

    public override void LevelComplete(bool withBonus)
    {
        GoToState(States.STATE_4);
    }

}
