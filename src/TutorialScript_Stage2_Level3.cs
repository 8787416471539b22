/*
 * Three-step tutorial. The STATE_0 intro circles two cells and waits for Play, STATE_1 unfreezes
 * input for play, and LevelComplete enters STATE_2, whose closing screen leads to NextLevel on the
 * next Play press.
 */
using UnityEngine;
using InputHelper;


public class TutorialScript_Stage2_Level3 : TutorialScript
{

    enum States
    {
        STATE_0 = 0,
        STATE_1,
        STATE_2,
    }
    /// <summary>
    /// Starts at STATE_0 and changes only inside GoToState.
    /// </summary>
    States state;

    /// <summary>
    /// Built through AddDelegate after STATE_2 freezes input. It restores the avatar, curtains and
    /// Play button that STATE_1 turned off.
    /// </summary>
    public void State2()
    {
        tutorial.TurnOnCurtains();
        
        tutorial.SetAvatar(true);
        tutorial.TurnOffCounters();

        tutorial.SetText("TUTORIAL_S2_L3_02");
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
                tutorial.SetText("TUTORIAL_S2_L3_01");
                tutorial.SetPlayButton(true);
                tutorial.SetAvatarPosition(0, 0, true);

                {
                    // Cells (0,0) and (2,4), written as x,y pairs.
                    int[] inds = { 0, 0, 
                                   2, 4, };
                    
                    tutorial.SetCircleOnBoardCells(inds, 1f, false);
                }
            
                break;
            case States.STATE_1:
                tutorial.UnfreezeInput();
                tutorial.TurnOffCurtains();
                tutorial.TurnOnCounters();
                tutorial.SetAvatar(false);
                break;
            case States.STATE_2:
                tutorial.FreezeInput();
                tutorial.AddDelegate(this.State2, 1f);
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
    /// STATE_1 has no case here, so only LevelComplete moves the tutorial on from play.
    /// </summary>
    public override void PlayButtonPressed()
    {
        switch (state)
        {
            case States.STATE_0:
                GoToState(States.STATE_1);
                break;
            case States.STATE_2:
                tutorial.NextLevel();
                break;
        }
    }

    /// <summary>
    /// withBonus is not used.
    /// </summary>
    public override void LevelComplete(bool withBonus)
    {
        GoToState(States.STATE_2);
    }
}
