/*
 * Counts down from a start value. StartTimer loads the time and enables the component. Update
 * subtracts scaled or unscaled delta time multiplied by timescale. Once the time goes below zero,
 * TimerEnd disables the component and sends OnTimerEnd to the same GameObject.
 */
using UnityEngine;

public class Timer : MonoBehaviour {

    [SerializeField]
    float _time;
    public string description = "Timer";
    public float time{
        get{
            return _time;
        }
    }

    public float percent{
        get{
            // Runs from 0 at the start to 1 at the end: with duration 4 and time 1 it reads 0.75.
            return 1.0f - Mathf.Clamp(_time / duration, 0, 1);
        }
    }


    public float duration = 1;
    public bool deltaTime = true;

    [SerializeField]
    float _timescale = 1;
    public float timescale{
        get{
            // A negative scale reads as 0, which pauses the countdown.
            return Mathf.Max(0, _timescale);
        }
        set{
            _timescale = Mathf.Max(0, value);
        }
    }
        
    void Update(){
        if(deltaTime){
            _time -= Time.deltaTime * timescale;
        }else{
            _time -= Time.unscaledDeltaTime * timescale;
        }
        
        if(_time < 0){
            TimerEnd();
        }
    }
    
    public void StartTimer (){
        StartTimer(duration);
    }

    public void StartTimer(float maxTime){
        duration = maxTime;
        _time = maxTime;
        enabled = true;
    }

    public void StopTimer(){
        enabled = false;
    }
    
    public void TimerEnd(){
        enabled = false;
        // Setting -1 makes percent read 1 after the end.
        _time = -1;
        gameObject.SendMessage("OnTimerEnd", this, SendMessageOptions.DontRequireReceiver);
    }
}
