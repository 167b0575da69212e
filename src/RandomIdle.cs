/*
 * Staggers an animated character's idle. Start jumps the current animation to a random point, and
 * while the object is enabled a coroutine waits 0 to 5 seconds, then fires one of two idle
 * triggers every 3 to 15 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RandomIdle : MonoBehaviour
{
    float delay;
    float idleInterval;
	float randomIdle;

// Use this for initialization
void Start () {

		Animator animator = GetComponent<Animator>();
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        animator.Play(stateInfo.fullPathHash, -1, Random.Range(0f,1f));
		
	}
	
	void OnEnable()
	    {
			delay = Random.Range(0f, 5f);
	        StartCoroutine("TriggerIdle");
	    }
	
	void OnDisable()
	 {
	 	StopCoroutine("TriggerIdle");
	 }
	 
	// Update is called once per frame
	void Update () {
		
		
		
	}
	
   IEnumerator TriggerIdle()
    {
		
		yield return new WaitForSeconds(delay);

      while(true)
      {
		idleInterval = Random.Range(3f, 15f);
        yield return new WaitForSeconds(idleInterval);
		 // The integer Random.Range excludes its maximum, giving 0 to 3, so trigger_idle02 fires
		 // in three cases out of four and trigger_idle03 in one.
		 randomIdle = Random.Range(0, 4);
         if (randomIdle >= 1)
         {
         	this.transform.GetComponent<Animator>().SetTrigger("trigger_idle02");
          }
		  else
		   {
		   	this.transform.GetComponent<Animator>().SetTrigger("trigger_idle03");
	     }
  }
 }
}
