/*
 * A spider variant with no added code. The attribute makes Unity add a ShootingHandler whenever
 * this component is added.
 */
using UnityEngine;

[RequireComponent(typeof(ShootingHandler))]
public class SpiderShooterAI : SpiderAI {
	
}
