/*
 * Once, at Start, multiplies the sizes and velocities of legacy particle emitters, and the start
 * size of particle systems, on this object and its children by a fixed factor.
 */
using UnityEngine;

class ParticleScale : MonoBehaviour {
	/// <summary>
	/// The factor is set per instance; the default 1 leaves every value unchanged, while 2 doubles
	/// them.
	/// </summary>
	public float particleScale=1;
	public void Start () {
		var emitters=gameObject.GetComponentsInChildren<ParticleEmitter>();
		foreach (var emitter in emitters) {
			emitter.minSize *= particleScale;
			emitter.maxSize *= particleScale;
			emitter.worldVelocity *= particleScale;
			emitter.localVelocity *= particleScale;
			emitter.rndVelocity *= particleScale;
			emitter.angularVelocity *= particleScale;
			emitter.rndAngularVelocity *= particleScale;
		}
		var particles = gameObject.GetComponentsInChildren<ParticleSystem>();
		foreach (var particle in particles) {
			particle.startSize *= particleScale;
		}
	}
}
