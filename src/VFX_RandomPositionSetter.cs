/*
 * Starting at Awake, and also in edit mode, moves the particle system to a randomly chosen
 * transform from positions every waitTime seconds. It also uses that transform's mesh as the
 * emission shape.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class VFX_RandomPositionSetter : MonoBehaviour
{
    public ParticleSystem PS_System;
    public Transform[] positions;
    ParticleSystem.ShapeModule shapeM;
    public float waitTime = 1f;

    
    private void Awake()
    {
        // waitTime is read once here, so changing it later does not change the repeat interval.
        InvokeRepeating("myFunc", 0.0f, waitTime);
        shapeM = PS_System.shape;
    }
    IEnumerator SetRandom(float waitTime)
    {

        while (true)
        {
            yield return new WaitForSeconds(waitTime);
            Debug.Log("test");
        }
    }

    void myFunc()
    {
        // The integer overload of Random.Range excludes its maximum, so the index stays inside
        // positions. Every chosen transform needs a MeshFilter.
        int value = Random.Range(0, positions.Length);
        PS_System.transform.position = positions[value].position;
        shapeM.mesh = positions[value].GetComponent<MeshFilter>().mesh;
    }
}
