/*
 * Plays random Animator states from randomAnimList, switching after a countdown drawn between
 * minTime and maxTime. With randomAnimOnStart, enabling plays forcedStartAnimation (or a random
 * state) at once and waits startAnimTime if it is positive; otherwise enabling only starts the
 * countdown.
 */
using UnityEngine;

public class RandomAnimInAnimator : MonoBehaviour
{
    public float startAnimTime = 0;
    private Animator _animator;
    private float currentTime;

    public string[] randomAnimList;
    public string forcedStartAnimation = string.Empty;
    public float minTime = 3.0f;
    public float maxTime = 10.0f;

    public bool randomAnimOnStart = true;

    private void OnEnable()
    {
        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
        }

        if (randomAnimOnStart)
        {
            currentTime = -1f;
            ChangeAnimation(true);
        }
        else
            currentTime = Random.Range(minTime, maxTime);
    }

    void Update()
    {
        // Once the countdown reaches zero or below, a new state plays and the timer is redrawn.
        currentTime -= Time.deltaTime;

        if(currentTime > 0)
        {
            return;
        }
        ChangeAnimation();
    }

    private void ChangeAnimation(bool isStartAnimation = false)
    {
        if (isStartAnimation)
        {
            if (forcedStartAnimation != string.Empty)
                _animator.Play(forcedStartAnimation);
            else
                _animator.Play(randomAnimList[Random.Range(0, randomAnimList.Length)]);
            if (startAnimTime > 0)
                currentTime = startAnimTime;
            else
                currentTime = Random.Range(minTime, maxTime);
            return;
        }
        // With an empty list nothing plays, but the timer is still reset.
        if (randomAnimList.Length > 0)
        {
            _animator.Play(randomAnimList[Random.Range(0, randomAnimList.Length)]);
        }
        currentTime = Random.Range(minTime, maxTime);
    }

}
