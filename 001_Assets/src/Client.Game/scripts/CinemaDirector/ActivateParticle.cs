using System;
using CinemaDirector;
using UnityEngine;

/// <summary>
/// Партикл в катсцене: на кости героя (или его оружия) или на самом объекте события;
/// создает его тот, кто подписан на onPlayParticle, и отдает через setParticle
/// </summary>
[CutsceneItem("Particles", "Activate Particle", CutsceneItemGenre.ActorItem)]
public class ActivateParticle : CinemaActorEvent
{
	public static event Action<ActivateParticle> onPlayParticle;
	public static event Action<ActivateParticle> onStopParticle;

	public ParticleSystem particlePrefab;
	public string boneName;
	public bool isWeapon;
	public string weaponName;
	public Vector3 offsetPosition;
	public Vector3 offsetRotation;
	public bool isRotate;

	private GameObject _particle;

	public Transform hero { get; private set; }

	public override void Trigger(GameObject actor)
	{
		hero = actor != null && actor != gameObject ? actor.transform : null;
		if (onPlayParticle != null)
		{
			onPlayParticle(this);
		}
	}

	public void setParticle(GameObject particle)
	{
		_particle = particle;
	}

	private void OnDisable()
	{
		if (_particle == null)
		{
			return;
		}
		_particle = null;
		if (onStopParticle != null)
		{
			onStopParticle(this);
		}
	}
}
