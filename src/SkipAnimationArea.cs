/*
 * Counts time since the last mouse-down on this object and asks the board to skip its animation
 * when two clicks fall within DoubleClickTime seconds.
 */
using UnityEngine;

public class SkipAnimationArea : MonoBehaviour
{
    private Board board;
    private float timeSinceLastMouseDown;
    public float DoubleClickTime = 0.5f;

    public void Start()
    {
        board = FindObjectOfType<Board>();
    }

    public void Update()
    {
        timeSinceLastMouseDown += Time.deltaTime;
    }

    void OnMouseDown()
    {
        if (timeSinceLastMouseDown < DoubleClickTime)
            board.SkipAnimationPressed();

        // Every click restarts the timer, so a third quick click also counts as a double click.
        timeSinceLastMouseDown = 0;
    }
}
