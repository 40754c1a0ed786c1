/*
 * Creates particle effects by copying a prefab, either loaded from resources by path or passed in,
 * under a parent with optional offsets. It then plays the first ParticleSystem found in the copy
 * and records it. The record lets callers stop or destroy effects singly, all under one parent, or
 * all at once. alive() drops entries that were destroyed elsewhere before each bulk operation. A
 * missing resource, or a copy with no ParticleSystem, is logged and returns null.
 */
using System.Collections.Generic;
using Platform;
using UnityEngine;

namespace Game
{
	// Запускает эффекты частиц: копия префаба (из ресурсов по пути или переданного) под родителем со сдвигом,
	// помнит запущенные, чтобы остановить или удалить их по одному, под родителем или все сразу
	public class ParticlePlayer : IParticlePlayer
	{
		private const string LogTag = "ParticlePlayer";

		private readonly ILog _log;
		private readonly IResourceManager _resourceManager;

		private readonly List<ParticleSystem> _particles = new List<ParticleSystem>();

		public ParticlePlayer(ILog log, IResourceManager resourceManager)
		{
			_log = log;
			_resourceManager = resourceManager;
		}

		public ParticleSystem playParticle(string particlePath, Transform parent, Vector3? offsetPosition = null, Vector3? offsetRotation = null, bool isRotate = false)
		{
			var prefab = _resourceManager.getResource<GameObject>(particlePath);
			// Nothing is created when the resource is missing.
			if (prefab == null)
			{
				_log.LogErrorFormat(LogTag, "Particle not found: {0}", particlePath);
				return null;
			}

			return play(prefab, parent, offsetPosition, offsetRotation, isRotate);
		}

		public ParticleSystem playParticle(ParticleSystem particle, Transform parent, Vector3? offsetPosition = null, Vector3? offsetRotation = null, bool isRotate = false)
		{
			// The component's whole GameObject is copied, not just the component.
			return play(particle.gameObject, parent, offsetPosition, offsetRotation, isRotate);
		}

		public ParticleSystem playUIParticle(string resoursesPath, RectTransform parent, bool oneScale = false)
		{
			var prefab = _resourceManager.getResource<GameObject>(resoursesPath);
			if (prefab == null)
			{
				_log.LogErrorFormat(LogTag, "UI particle not found: {0}", resoursesPath);
				return null;
			}

			return playUIParticle(prefab, parent, oneScale);
		}

		// oneScale - масштаб 1, иначе масштаб префаба
		public ParticleSystem playUIParticle(GameObject particle, RectTransform parent, bool oneScale)
		{
			// With the flag false, the copy keeps the prefab's local position, rotation and scale
			// relative to the parent.
			GameObject instance = Object.Instantiate(particle, parent, false);
			if (oneScale)
			{
				// Without oneScale the prefab's own local scale stays.
				instance.transform.localScale = Vector3.one;
			}

			return start(instance);
		}

		public void stopParticle(ParticleSystem particle)
		{
			if (particle != null)
			{
				// Stop leaves both the object and its record in place. Only destroy removes them.
				particle.Stop();
			}
		}

		public void stopAllParticles(Transform parent)
		{
			foreach (ParticleSystem particle in alive())
			{
				// IsChildOf is also true for the parent itself, so an effect on the parent is
				// stopped too.
				if (particle.transform.IsChildOf(parent))
				{
					particle.Stop();
				}
			}
		}

		public void stopAllParticles()
		{
			foreach (ParticleSystem particle in alive())
			{
				particle.Stop();
			}
		}

		public void destroyParticle(ParticleSystem particle)
		{
			// The record is dropped first. An object Unity has already destroyed compares equal to
			// null, so in that case only the record goes.
			_particles.Remove(particle);
			if (particle != null)
			{
				Object.Destroy(particle.gameObject);
			}
		}

		public void destroyAllParticles()
		{
			foreach (ParticleSystem particle in alive())
			{
				Object.Destroy(particle.gameObject);
			}
			// Destroy takes effect at the end of the frame, but the records are emptied at once,
			// so later calls no longer see these effects.
			_particles.Clear();
		}

		// isRotate - поворот offsetRotation относительно родителя, иначе эффект сохраняет поворот префаба в мире
		private ParticleSystem play(GameObject prefab, Transform parent, Vector3? offsetPosition, Vector3? offsetRotation, bool isRotate)
		{
			GameObject instance = Object.Instantiate(prefab, parent, false);
			// With no offset the effect sits exactly at the parent's origin.
			instance.transform.localPosition = offsetPosition ?? Vector3.zero;
			if (isRotate)
			{
				instance.transform.localEulerAngles = offsetRotation ?? Vector3.zero;
			}
			else
			{
				// Without isRotate the world rotation is copied from the prefab, so the parent's
				// rotation and offsetRotation have no effect.
				instance.transform.rotation = prefab.transform.rotation;
			}

			return start(instance);
		}

		private ParticleSystem start(GameObject instance)
		{
			// The search includes the root object. The first system found is the one played and
			// tracked.
			var particle = instance.GetComponentInChildren<ParticleSystem>();
			if (particle == null)
			{
				_log.LogErrorFormat(LogTag, "No particle system in {0}", instance.name);
				// The copy is destroyed so a failed play leaves nothing in the scene.
				Object.Destroy(instance);
				return null;
			}

			// Passing true also starts child particle systems.
			particle.Play(true);
			_particles.Add(particle);
			return particle;
		}

		// запущенные и ещё не удалённые
		private List<ParticleSystem> alive()
		{
			// Destroyed effects compare equal to null and are pruned. A copy of the list is
			// returned, so callers may change the record while they iterate.
			_particles.RemoveAll(particle => particle == null);
			return new List<ParticleSystem>(_particles);
		}
	}
}
