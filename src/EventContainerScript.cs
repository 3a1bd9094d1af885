/*
 * Slides this object along its own left axis at 30 units per second, logging every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DG.Tweening;


public class EventContainerScript : MonoBehaviour {


    void Start() {
        
    }

    void Update()
    {
        Move();
    }

    void Move() {
        Debug.Log("Move");
        base.transform.Translate(Vector3.left * 30 * Time.deltaTime);
    }
}
