/*
 * A spider enemy that adds nothing to AIHandler. The exploder and shooter spiders derive from it.
 */
using UnityEngine;

public class SpiderAI : AIHandler {

}
