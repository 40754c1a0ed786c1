/*
 * Loads weapon prefabs for the hero's right and left hands and returns their transforms as a
 * two-element array, right first. An empty name or a load that yields no object leaves null in
 * that slot. The async path splits one combined weapons string through WeaponsFactoryHelper. It
 * then runs a coroutine on the home thread and completes a Future once both loads are done.
 */
using System.Collections;
using Game;
using UnityEngine;

/// <summary>
/// Оружие героя: префабы Weapons/{имя} для правой и левой руки (пустое имя - руки без оружия)
/// </summary>
public class WeaponsFactory : IWeaponsFactory
{
	private readonly IResourcesObjectFactory _objectFactory;
	private readonly IHomeThreadHelper _homeThread;

	public WeaponsFactory(IResourcesObjectFactory objectFactory, IHomeThreadHelper homeThread)
	{
		_objectFactory = objectFactory;
		_homeThread = homeThread;
	}

	public Transform[] createWeapons(string weaponRight, string weaponLeft)
	{
		return new[] { createWeapon(weaponRight), createWeapon(weaponLeft) };
	}

	public ICoroutineResult<Transform[]> createWeaponsAsync(string weapons)
	{
		string weaponRight;
		string weaponLeft;
		WeaponsFactoryHelper.getWeaponsName(weapons, out weaponRight, out weaponLeft);

		var result = new Future<Transform[]>();
		// The Future is returned before the coroutine finishes, and callers wait on it for the
		// array.
		_homeThread.executeCoroutine(createWeaponsCoroutine(weaponRight, weaponLeft, result));
		return result;
	}

	private Transform createWeapon(string weaponName)
	{
		if (string.IsNullOrEmpty(weaponName))
		{
			return null;
		}

		GameObject weapon = _objectFactory.loadObject(ResourceType.Weapon, weaponName);
		return weapon == null ? null : weapon.transform;
	}

	private IEnumerator createWeaponsCoroutine(string weaponRight, string weaponLeft, Future<Transform[]> result)
	{
		// Both loads are requested before either is awaited, and yielding right then left only
		// sets the order of waiting.
		ICoroutineResult<GameObject> right = string.IsNullOrEmpty(weaponRight) ? null : _objectFactory.loadObjectAsync(ResourceType.Weapon, weaponRight);
		ICoroutineResult<GameObject> left = string.IsNullOrEmpty(weaponLeft) ? null : _objectFactory.loadObjectAsync(ResourceType.Weapon, weaponLeft);

		if (right != null)
		{
			yield return right;
		}

		if (left != null)
		{
			yield return left;
		}

		// A hand that was skipped or loaded nothing ends as null in its slot.
		result.done(new[] { transformOf(right), transformOf(left) });
	}

	private static Transform transformOf(ICoroutineResult<GameObject> loading)
	{
		return loading == null || loading.result == null ? null : loading.result.transform;
	}
}
