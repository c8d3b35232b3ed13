/*
 * Pulses a LineRenderer's width around its starting multiplier and blinks an optional Halo in step
 * with the same sine wave.
 */
using UnityEngine;

public class LaserPulsation : MonoBehaviour 
{

		public float Speed = 10;
		public float Size = 0.3f;
		private Behaviour halo;
		private LineRenderer line;
	    float baseLineWidth;

		// Use this for initialization
		void Start () {
				halo = GetComponent ("Halo") as Behaviour;
				line = GetComponent<LineRenderer>();
        baseLineWidth = line.widthMultiplier;
    }
		
		// Update is called once per frame
		void Update () {
				
				// With Size 0.3 the width swings between 0.7x and 1.3x.
				float sin = Mathf.Sin ((Time.time + Mathf.Cos(Time.time)) * Speed);

                line.widthMultiplier = baseLineWidth * (1 + sin * Size);

				if (halo != null) 
				{
						 
						halo.enabled = sin > 0;
				}
		}
}
