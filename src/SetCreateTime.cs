/*
 * On start, writes the time since level load into _CreateTime on this renderer's own material
 * instance.
 */
using UnityEngine;

public class SetCreateTime : MonoBehaviour
{
    void Start()
    {
        GetComponent<MeshRenderer>().material.SetFloat("_CreateTime", Time.timeSinceLevelLoad);
    }
    
    void Update()
    {
        
    }
}
