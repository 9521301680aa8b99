/*
 * Plays random idle variations: Start waits a random time in _waitForIdleVariationRange, sets the
 * IdleVariation integer, then resets it to -1 after 0.25 s. Setting Finished to true fires the
 * Finished trigger and invokes FinalAnimFinished 1.85 s later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class IdleVariation : MonoBehaviour
{
    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private int _variationsCount;

    [SerializeField]
    private Vector2 _waitForIdleVariationRange = new Vector2 (4, 12);
    
    private const string idleVariation = "IdleVariation";
    private const string react = "React";
    private const string finished = "Finished";

    private bool _finished;
    public bool Finished
    {
        get {
            return _finished;
        }
        set {
            _finished = value;
            if(_finished){
                StartCoroutine(WaitForFinalAnim());
            }
        }
    }

    public UnityEvent FinalAnimFinished;

    IEnumerator Start(){
        // Finished is checked only between cycles, so a variation already under way completes its
        // waits first.
        while(!Finished){
            yield return new WaitForSeconds(Random.Range(_waitForIdleVariationRange.x, _waitForIdleVariationRange.y));
            // The integer Random.Range excludes its upper bound, so a _variationsCount of 3 yields
            // 0, 1 or 2.
            _animator.SetInteger(idleVariation, Random.Range(0, _variationsCount));
            yield return new WaitForSeconds(0.25f);
            _animator.SetInteger(idleVariation, -1);
        }
        yield return null;
    }

    IEnumerator WaitForFinalAnim(){
        _animator.SetTrigger(finished);
        yield return new WaitForSeconds(1.85f);
        FinalAnimFinished.Invoke();
    }
}
