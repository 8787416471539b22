/*
 * Minimal two-state tutorial. StartTutorial stores the tutorial and enters STATE_0, which sets one
 * text key. LevelComplete enters STATE_1, which only records the new state.
 */
using UnityEngine;
using InputHelper;

public class TutorialScript_Template : TutorialScript
{

    enum States
    {
        STATE_0 = 0,
        STATE_1
    }
    States state;


    private void GoToState(States n)
    {
        switch (n)
        {
            case States.STATE_0:
                tutorial.SetText("TUTORIAL_Sx_Ly_0z");
                break;
            case States.STATE_1:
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
    /// withBonus is unused.
    /// </summary>
    public override void LevelComplete(bool withBonus)
    {
        GoToState(States.STATE_1);
    }
}
