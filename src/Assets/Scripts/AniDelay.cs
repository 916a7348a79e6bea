using UnityEngine;

public class AniDelay : MonoBehaviour {

	public float DelayTime ;
	
	public string Name = "chibang_anm";
	
	// Use this for initialization
	void Start () {
		
		// Starting the clip at DelayTime offsets it; Play resumes from there.
		gameObject.animation[Name].time = DelayTime;
		
		gameObject.animation.Play();
		

	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
