/*
 * Once, at Start, multiplies the sizes and velocities of legacy particle emitters, and the start
 * size of particle systems, on this object and its children by screen height over 1024.
 */
using UnityEngine;

class ParticleAutoScale : MonoBehaviour {
	public void Start () {
		// For example, a 768-pixel-high screen gives 0.75 and shrinks everything by a quarter.
		var scale = Screen.height / 1024f;
		var emitters=gameObject.GetComponentsInChildren<ParticleEmitter>();
		foreach (var emitter in emitters) {
			emitter.minSize *= scale;
			emitter.maxSize *= scale;
			emitter.worldVelocity *= scale;
			emitter.localVelocity *= scale;
			emitter.rndVelocity *= scale;
			emitter.angularVelocity *= scale;
			emitter.rndAngularVelocity *= scale;
		}
		var particles = gameObject.GetComponentsInChildren<ParticleSystem>();
		foreach (var particle in particles) {
			particle.startSize *= scale;
		}
	}
}
