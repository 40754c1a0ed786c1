/*
 * Unity component that ticks the scheduler and the timer once per frame from Update.
 */
using UnityEngine;

public class GameSchedulerHelper : MonoBehaviour
{
    IScheduler _scheduler;

    ITimer _timer;

    private void Start()
    {
        _scheduler = TheGame.ioc.getClass<IScheduler>();
        _timer = TheGame.ioc.getClass<ITimer>();
    }

    void Update()
    {
        _scheduler.tickTack();
        _timer.tickTack();
    }
}
