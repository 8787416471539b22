/*
 * Shifts a set of objects from their recorded start positions along per-object directions, scaled
 * by a zoom factor from the caller.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuBackgroundScript : MonoBehaviour
{
    public GameObject[] movingObjects;
    public Vector3[] movingDirections;
    List<Vector3> startPositions = new List<Vector3>();

    public void Start()
    {
        for (int i = 0; i < movingObjects.Length; i++)
        {
            startPositions.Add(movingObjects[i].transform.position);
        }
    }

    public void SetZoomFactor(float factor)
    {
        // Needs Start to have run and movingDirections at least as long as movingObjects.
        for (int i = 0; i < movingObjects.Length; i++)
        {
            movingObjects[i].transform.position = startPositions[i] + movingDirections[i] * factor;
        }
    }
    
}
