/*
 * Drives how one character model looks and sounds. It switches the model's grade child objects on
 * or off by enhance level, moves factory-made weapon meshes onto hand bones, and plays idle, pose
 * and ship clips loaded through the resource manager. It also loads and unloads MasterAudio sound
 * groups and, each frame in play mode, sets the flutter shader values from the chest bone's angle.
 * Awake must run first: it fills _heroParts, which pelvis, getAllRenderers and hideHero read.
 * Weapon changes go through the private setWeapons, which reapplies grades to the weapons only,
 * while setEnhance reapplies them to both body and weapons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using UnityEngine;
using Platform;
using Data;
using DarkTonic.MasterAudio;

[ExecuteInEditMode]
public class HeroController : MonoBehaviour
{
	#region Constants

	/// <summary>
	/// Passing this value as the start time to playSetAnimation picks a random point between 0 and
	/// the clip's length.
	/// </summary>
	public const float RandomStartTime = -1f;
	public const string IdleAnimationPathFormat = "Animations/Idle/{0}";
	public const string PoseAnimationPathFormat = "Animations/Poses/{0}_pose";
	public const string BreatheAnimationPathFormat = "Animations/Poses/{0}_breath";

	private const string LogTag = "HeroController";
	/// <summary>
	/// Index i matches grade number i + 1, so "Grade1" is shown when the grade list contains 1.
	/// </summary>
	readonly string[] gradesName = new[] { "Grade1", "Grade2", "Grade3", "Grade4" };
	readonly string pelvisName = "pelvis";
	/// <summary>
	/// Index 0 is the right hand and index 1 the left, matching RightWeaponId and LeftWeaponId.
	/// </summary>
	readonly string[] weaponsBonesName = new[] { "r_weapon", "l_weapon" };

	private const int RightWeaponId = 0;
	private const int LeftWeaponId = 1;

	#endregion Constants

	#region Fields

	public string audioGroup;
	public string idleAudioGroup;
	[SerializeField]
	private string animationName;
	[SerializeField]
	private Transform chestBone;
	[SerializeField]
	private Vector3 chestBoneRotation;
	[SerializeField]
	private List<AnimationParameters> animationParameters;
	[SerializeField]
	private List<EnchaceShowSettings> enchaceShowSettings;

	private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();    
	private readonly LazyInjection<IWeaponsFactory> _weaponsFactory = new LazyInjection<IWeaponsFactory>();
	private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
	private Animation _animation;
	private Transform[] _weaponBones;
	private Transform _pelvis;
	private int _enhanceLevel;
	/// <summary>
	/// Extra grades to show on top of those from the enhance level; entries equal to 0 are skipped.
	/// Only the BoosterScreen branch of playAnimation sets it.
	/// </summary>
	private int[] _unenhancedGradesOverride;
	/// <summary>
	/// Direct children of the root, captured in Awake; null until Awake has run.
	/// </summary>
	private Transform[] _heroParts;
	private DynamicSoundGroupCreator _soundGroupCreator;

	/// <summary>
	/// Flutter values recorded in Awake, keyed by the renderer's GameObject name; renderers that
	/// share a name share one entry, and the last one written wins.
	/// </summary>
	Dictionary<string, float> _brancheScales = new Dictionary<string, float>();
	Dictionary<string, float> _edgeScale = new Dictionary<string, float>();

	#endregion Fields

	#region Properties

	/// <summary>
	/// Null when there is no default clip or nothing is playing; otherwise the playback time of the
	/// default clip's state.
	/// </summary>
	public float? playingClipTime
	{
		get { return (this.animation.clip == null || !this.animation.isPlaying) ? (float?)null : animation[this.animation.clip.name].time; }
	}

	private Animation animation
	{
		get
		{
			if (this._animation == null)
			{
				this._animation = this.GetComponent<Animation>();
			}

			return this._animation;
		}
	}

	/// <summary>
	/// The bones are found once by a recursive name search. The array is cached even when an entry
	/// is null, so a missing bone is not searched for again.
	/// </summary>
	private Transform[] weaponsBones
	{
		get
		{
			if (this._weaponBones == null)
			{
				this._weaponBones = new Transform[this.weaponsBonesName.Length];
				for (int i = 0; i < this.weaponsBonesName.Length; i++)
				{
					this._weaponBones[i] = Platform.SceneUtils.findChildRecursive(transform, this.weaponsBonesName[i]);
				}
			}

			return this._weaponBones;
		}
	}

	/// <summary>
	/// Searches only the direct children captured in Awake, not deeper levels; a miss stays null
	/// and is searched for again on the next read.
	/// </summary>
	public Transform pelvis
	{
		get
		{
			if (this._pelvis == null)
			{
				this._pelvis = Array.Find(this._heroParts, part => part.name == pelvisName);
			}

			return this._pelvis;
		}
	}

	public string heroName
	{
		// Removes the "(Clone)" suffix Unity adds on Instantiate, so the name can build animation
		// paths; the setter stores the value unchanged.
		get { return gameObject.name.Replace("(Clone)", string.Empty); }
		set { gameObject.name = value; }
	}

	#endregion Properties

	#region Methods

	public void setEnhance(int enhanceLevel)
	{
		this._enhanceLevel = enhanceLevel;
		this.updateEnhance(true);
	}

	[Serializable]
	public class EnchaceShowSettings
	{
		[SerializeField]
		public int enhance;
        [SerializeField]
		public List<int> onGrades;
        [SerializeField]
		public List<int> offGrades;
	}

	public enum HeroType
	{
		Idle,
		BoosterScreen,
		Talk
	}

	[Serializable]
	private class AnimationParameters
	{
		public HeroType type;
		public string rightHandWeaponName;
		public string leftHandWeaponName;
		public int[] grades;
	}

	#region Hero behavior

	/// <summary>
	/// Builds the list of visible grades. Example: _enhanceLevel 1 gives [1,2]. An override of
	/// [0,4] skips 0 and adds 4, giving [1,2,4]. A setting with enhance 2, onGrades [3] and
	/// offGrades [4] then gives [1,2,4,3], and removing 4 leaves [1,2,3]. onGrades are added
	/// without a duplicate check, and Remove drops only the first match. With modifyRoot false,
	/// only the weapons are updated.
	/// </summary>
	private void updateEnhance(bool modifyRoot = true)
	{
		var grades = new List<int>();

		for (int i = 0; i <= _enhanceLevel; i++)
		{
			grades.Add(i + 1);
		}

		if (_unenhancedGradesOverride != null)
		{
			for (int i = 0; i < _unenhancedGradesOverride.Length; i++)
			{
				int grade = _unenhancedGradesOverride[i];
				if (grade != default(int) && !grades.Contains(grade))
				{
					grades.Add(grade);
				}
			}
		}

		if (enchaceShowSettings != null)
		{
			for (int i = 0; i < enchaceShowSettings.Count; i++)
			{
				var setting = enchaceShowSettings[i];
				if (setting.enhance == _enhanceLevel + 1)
				{
					for (int j = 0; j < setting.onGrades.Count; j++)
					{
						grades.Add(setting.onGrades[j]);
					}

					for (int j = 0; j < setting.offGrades.Count; j++)
					{
						grades.Remove(setting.offGrades[j]);
					}
				}
			}
		}

		var gradesArray = grades.ToArray();
		if (modifyRoot)
			setTargetEnhance(this.transform, gradesArray);

		this.setWeaponEnhance(gradesArray);
	}

    /// <summary>
    /// Uses the first child of each bone, which is where setWeapon places the weapon parts.
    /// </summary>
    private void setWeaponEnhance(int[] grades)
    {
		for (int i = 0; i < weaponsBones.Length; i++)
        {
			if (this.weaponsBones[i] != null && this.weaponsBones[i].childCount > 0)
				this.setTargetEnhance(weaponsBones[i].GetChild(0), grades);
        }
    }

	/// <summary>
	/// Looks for Grade1 to Grade4 as direct children of the target. A missing Grade2 to Grade4 is
	/// logged only when the target is the root. A missing Grade1, or any grade missing on a weapon,
	/// is skipped silently.
	/// </summary>
	private void setTargetEnhance(Transform target, int[] grades)
	{
        if(target == null)
        {
            return;
        }

        for (int i = 0; i < gradesName.Length; i++)
		{
			var gradePath = gradesName[i];
			var element = target.Find(gradePath);

			if (element == null)
			{
                if (target == this.transform && i > 0)
                {
				    _log.instance.LogErrorFormat(LogTag, "{0}: cannot find {1} element", heroName, gradePath);
                }

				continue;
			}

			// The element is active when the grade list has an entry equal to its grade number i +
			// 1.
			element.gameObject.SetActive(grades.has(grade => grade == (i + 1)));
		}
	}

	/// <summary>
	/// Includes inactive children. Reading .material gives each renderer its own material instance
	/// before the mask colour is set.
	/// </summary>
	private void setColorMask(Color color)
	{
		SkinnedMeshRenderer[] renderers = this.transform.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].material.SetColor(ShaderCachedProperties._ColorMask, color);
		}
	}

	#endregion Hero behavior

	#region Animation

	/// <summary>
	/// GetComponentsInChildren is called without includeInactive, so inactive parts are skipped.
	/// Renderers without a shared material or shader are also dropped.
	/// </summary>
	private Renderer[] getAllRenderers()
	{
		List<Renderer> list = new List<Renderer>();
		
		for (int i = 0; i < this._heroParts.Length; i++)
		{
			var renderers = this._heroParts[i].GetComponentsInChildren<Renderer>();
			if (renderers != null && renderers.Length > 0)
			{
				renderers = Array.FindAll(renderers, delegate(Renderer currentRenderer)
				{
					if (currentRenderer != null && currentRenderer.sharedMaterial != null && currentRenderer.sharedMaterial.shader != null)
					{
						return true;
					}

					return false;
				});
				list.AddRange(renderers);
			}
		}

		return list.ToArray();
	}

	#endregion Animation

	#region weapons

	/// <summary>
	/// Toggles the bone objects themselves, so whatever hangs under them is hidden or shown with
	/// them.
	/// </summary>
	public void changeWeaponVisible(bool isVisible)
	{
		for (int i = 0; i < this.weaponsBones.Length; i++)
		{	
			this.weaponsBones[i].gameObject.SetActive(isVisible);
		}
	}

	public void changeWeaponVisible(bool rightWeaponVisible, bool leftWeaponVisible)
	{
		this.weaponsBones[RightWeaponId].gameObject.SetActive(rightWeaponVisible);
		this.weaponsBones[LeftWeaponId].gameObject.SetActive(leftWeaponVisible);
	}

	#endregion weapons

	#region Public animation methods

	/// <summary>
	/// WeaponsFactoryHelper splits the combined string into right and left names. The factory's
	/// transforms are then emptied and destroyed by the private setWeapons.
	/// </summary>
	public void setWeapons(string weapons)
	{
		string weaponRight;
		string weaponLeft;

		WeaponsFactoryHelper.getWeaponsName(weapons, out weaponRight, out weaponLeft);
		Transform[] weaponTransforms = this._weaponsFactory.instance.createWeapons(weaponRight, weaponLeft);

		this.setWeapons(weaponTransforms);
	}

	public void setWeapons(string weaponRight, string weaponLeft)
	{
		Transform[] weaponTransforms = this._weaponsFactory.instance.createWeapons(weaponRight, weaponLeft);

		this.setWeapons(weaponTransforms);
	}

	/// <summary>
	/// Returns at once while any clip is playing. Only the Talk branch uses the animationName
	/// argument (or the serialized name when the argument is empty). With no type, and for Idle,
	/// playDefaultAnimation reads the serialized field instead.
	/// </summary>
	public void playAnimation(string animationName = null, HeroType? type = null, float? animationCurrentTime = null)
	{
		if (this.animation.isPlaying)
		{
			return;
		}

		if (string.IsNullOrEmpty(animationName))
		{
			animationName = this.animationName;
		}


        if (!type.HasValue)
        {
            this.playDefaultAnimation(animationCurrentTime);
            return;
        }

		AnimationParameters arguments = null;
		if (this.animationParameters != null)
		{
			arguments = this.animationParameters.Find(item => item.type == type.GetValueOrDefault() && type.HasValue);
		}

		// Queues the hero's pose clip, then its breathe clip. If parameters exist, setWeapons
		// first reapplies the current grades to the new weapons; setEnhance then reapplies them to
		// body and weapons with the new override grades in place.
		if (type == HeroType.BoosterScreen && type.HasValue)
		{
			this.playAnimationSequence(
				string.Format(PoseAnimationPathFormat, heroName),
				string.Format(BreatheAnimationPathFormat, heroName)
				);

			if (arguments != null)
			{
				this.setWeapons(arguments.rightHandWeaponName, arguments.leftHandWeaponName);
				this._unenhancedGradesOverride = arguments.grades;
				this.setEnhance(this._enhanceLevel);
			}

			return;
		}
		else if (type == HeroType.Talk && type.HasValue)
		{
			this.playSetAnimation(string.Format(IdleAnimationPathFormat, animationName), animationCurrentTime);
			return;
		}
		else if (type == HeroType.Idle && type.HasValue)
		{
			this.playDefaultAnimation(animationCurrentTime);
            if (arguments != null)
            {
                this.setWeapons(arguments.rightHandWeaponName, arguments.leftHandWeaponName);
            }
			return;
		}


		// Reached only for a HeroType value outside the three named members.
		this.playDefaultAnimation(animationCurrentTime);
	}

	/// <summary>
	/// Registers clip1 under its own name, makes it the default clip and plays it. Each non-empty
	/// post animation is then queued with PlayQueued, in array order, after the current clip.
	/// </summary>
	public void playShipAnimation(string clip1, string[] postAnimations)
	{
        const string prefix = "TechTreeShips/CharacterAnimations/{0}";

		if (this.animation.isPlaying)
		{
			return;
		}

		var idleShip = this._resourceManager.instance.getResource<AnimationClip>(string.Format(prefix, clip1));
		this.animation.AddClip(idleShip, clip1);
        this.animation.playAutomatically = true;
        this.animation.clip = animation[clip1].clip;

        // Toggling the object off and on before Play, as playSetAnimation also does, restarts the
        // GameObject with the new default clip.
        this.gameObject.SetActive(false);
        this.gameObject.SetActive(true);
        this.animation.Play();

		if (postAnimations != null && postAnimations.Length > 0)
		{
			foreach (var postAnimation in postAnimations)
			{
				if (string.IsNullOrEmpty(postAnimation)) continue;
                var postAnim = this._resourceManager.instance.getResource<AnimationClip>(string.Format(prefix, postAnimation));

                this.animation.AddClip(postAnim, postAnimation);
				this.animation.PlayQueued(postAnimation);
			}
		}
	}

	#endregion Public animation methods

	#region Load / unload

	/// <summary>
	/// Puts every part back directly under the root at local position zero; nothing is deactivated.
	/// </summary>
	public void hideHero()
	{
		for (int i = 0; i < this._heroParts.Length; i++)
		{
			this._heroParts[i].SetParent(transform);
			this._heroParts[i].localPosition = Vector3.zero;
		}
	}

	/// <summary>
	/// Creates a fresh dynamic group under this transform and loads each ';'-separated name.
	/// Example: "a;b;" loads "a" and "b" and skips the empty entry. CreateItems runs once, after
	/// all groups are loaded.
	/// </summary>
	public void loadIdleSoundGroup()
	{
		if (tryCreateDynamicSoundGroup())
        {
			string[] groups = this.idleAudioGroup.Trim().Split(';');

            foreach (var group in groups)
            {
                if(!string.IsNullOrEmpty(group))
                    _soundGroupCreator.transform.loadSoundGroup(group);
            }

			this._soundGroupCreator.CreateItems();
		}
	}

	/// <summary>
	/// Unloads the previous hero's groups that this hero does not use. Example: this "a;b", before
	/// "b;c" unloads only "c". Only this hero's list is trimmed, so surrounding whitespace in
	/// before's entries makes them count as unused.
	/// </summary>
	public void unloadSoundUnused(HeroController before)
	{
		var groups = this.idleAudioGroup.Trim().Split(';');
		var beforeGroups = before.idleAudioGroup.Split(';');

        foreach (var beforeGroup in beforeGroups)
        {
			if(groups.All(x => x != beforeGroup))
				AudioHelper.unloadAudioGroup(beforeGroup);
        }
	} 

	/// <summary>
	/// Every entry is passed to unloadAudioGroup, empty ones included.
	/// </summary>
	public void unloadAllSoundGroup()
	{
		var groups = this.idleAudioGroup.Trim().Split(';');

		foreach (var group in groups)
		{
			AudioHelper.unloadAudioGroup(group);
		}
	}

	#endregion Load / unload

	#region Sounds

	/// <summary>
	/// Does nothing until loadIdleSoundGroup has created a sound group creator. The key must be
	/// "eventId@variant": "*" plays at volume 1 without naming a variant, any other variant is
	/// passed by name, and any other shape is logged.
	/// </summary>
	public void playSound(string soundShortKey)
	{
		if (_soundGroupCreator != null)
		{
			_soundGroupCreator.gameObject.SetActive(false);
            _soundGroupCreator.gameObject.SetActive(true);

			var splited = soundShortKey.Split('@');
			if (splited.Length == 2)
			{
				var eventId = splited[0];
				var variantName = splited[1];
				if (variantName == "*")
				{
                    MasterAudio.PlaySound3DAtTransform(eventId, transform, 1);
				}
				else
				{
                    MasterAudio.PlaySound3DAtTransform(eventId, transform, 1, null, 0, variantName);
				}
			}
			else
			{
				_log.instance.LogError(LogTag, "uncorrect format sound event");   
			}
		}
	}

	#endregion Sounds

	#region private

	/// <summary>
	/// For each of up to two factory transforms, setWeapon moves its children onto the matching
	/// bone, and the emptied root is then destroyed at once. updateEnhance(false) then applies the
	/// current grades to the new weapon parts only.
	/// </summary>
	private void setWeapons(Transform[] weapons)
	{
		if (weapons.Length > 0)
		{
			this.setWeapon(weapons[RightWeaponId], weaponsBones[RightWeaponId]);

			if (weapons[RightWeaponId] != null)
			{
				var rightWeapon = weapons[RightWeaponId].gameObject;
				rightWeapon.ClearMaterials();
				DestroyImmediate(rightWeapon);
			}
		}

		if (weapons.Length > 1)
		{
			this.setWeapon(weapons[LeftWeaponId], weaponsBones[LeftWeaponId]);

			if (weapons[LeftWeaponId] != null)
			{
				var leftWeapon = weapons[LeftWeaponId].gameObject;
				leftWeapon.ClearMaterials();
				DestroyImmediate(leftWeapon);
			}
		}

		this.updateEnhance(false);
	}

	/// <summary>
	/// Clears materials on the bone and destroys all its current children, even when weapon is
	/// null. The loop then runs backwards because SetParent removes each child from weapon and
	/// shifts the remaining indices; with 3 children it visits 2, 1, 0.
	/// </summary>
	private void setWeapon(Transform weapon, Transform weaponBone)
	{
		if (weaponBone == null)
			return;

		weaponBone.gameObject.ClearMaterials();

		for (int i = weaponBone.childCount - 1; i >= 0; i--)
		{
			DestroyImmediate(weaponBone.GetChild(i).gameObject);
		}

		if (weapon != null && weaponBone != null)
		{
			for (int i = weapon.childCount - 1; i >= 0; i--)
			{
				var weaponChild = weapon.GetChild(i);

				weaponChild.SetParent(weaponBone);
				weaponChild.localPosition = Vector3.zero;
				weaponChild.localRotation = Quaternion.identity;
				weaponChild.localScale = Vector3.one;
			}
		}
	}

	/// <summary>
	/// Exactly two ';'-separated names are blended. Example: "idle;blink" plays
	/// Animations/Idle/idle and blends Animations/Idle/blink at the same time. Any other count,
	/// such as "a;b;c", is used as one whole name.
	/// </summary>
	private void playDefaultAnimation(float? animationCurrentTime)
	{
        var animations = animationName.Split(';');        
        if(animations.Length == 2)
        {
            this.playMultipleAnimations(animationCurrentTime.HasValue ? animationCurrentTime.Value : 0.0f, 
                string.Format(IdleAnimationPathFormat, animations[0]), 
                string.Format(IdleAnimationPathFormat, animations[1]));
        } 
        else
        {
            this.playSetAnimation(string.Format(IdleAnimationPathFormat, animationName), animationCurrentTime);
        }
	}

	/// <summary>
	/// Loads a clip only when no default clip is set; an existing one is replaced by nothing and
	/// reused whatever the path. Start time: RandomStartTime gives a random point in the clip, null
	/// gives 0, and any other value is used as given.
	/// </summary>
	private void playSetAnimation(string animationPath, float? animationCurrentTime)
	{
		if (this.animation.isPlaying)
		{
			return;
		}

		if (this.animation.clip == null)
		{
            var resource = this._resourceManager.instance.getResource<AnimationClip>(animationPath);
            if (resource == null)
				return;

			this.animation.clip = resource;
			this.animation.AddClip(resource, resource.name);
		}
        this.animation.playAutomatically = true;

        this.gameObject.SetActive(false);
        this.gameObject.SetActive(true);
        this.animation.Play();

		var startTime = animationCurrentTime == RandomStartTime && animationCurrentTime.HasValue ? UnityEngine.Random.Range(0.0f, animation.clip.length) : animationCurrentTime.HasValue ? animationCurrentTime.Value : 0;
        this.animation[this.animation.clip.name].time = startTime;
	}

	/// <summary>
	/// Each clip is registered under its path and queued with a 1.4 second crossfade, so the clips
	/// play one after another once the current one ends.
	/// </summary>
	private void playAnimationSequence(params string[] sequence)
	{
		for (int i = 0; i < sequence.Length; i++)
		{
			var animationPath = sequence[i];

			var resource = this._resourceManager.instance.getResource<AnimationClip>(animationPath);
			this.animation.AddClip(resource, animationPath);
			this.animation.CrossFadeQueued(animationPath, 1.4f);
		}
	}

	/// <summary>
	/// All clips start at animationTime. The first one is played and becomes the default clip, so
	/// playingClipTime reports it; the rest are blended on top.
	/// </summary>
	private void playMultipleAnimations(float animationTime, params string[] animations)
	{
		for (int i = 0; i < animations.Length; i++)
		{
			var path = animations[i];
			var resource = this._resourceManager.instance.getResource<AnimationClip>(path);

			this.animation.AddClip(resource, resource.name);
			this.animation[resource.name].time = animationTime;

			if (i == 0)
			{
				this.animation.Play(resource.name);
				this.animation.clip = this.animation[resource.name].clip;
			}
			else
			{
				this.animation.Blend(resource.name);
			}
		}
	}

	/// <summary>
	/// Replaces _soundGroupCreator on every call.
	/// </summary>
	private bool tryCreateDynamicSoundGroup()
	{
		_soundGroupCreator = AudioHelper.createDynamicGroup(transform).GetComponent<DynamicSoundGroupCreator>();
		return _soundGroupCreator != null;
	}

	#endregion private 

    /// <summary>
    /// Also runs in the editor because of ExecuteInEditMode. The serialized chestBone is
    /// overwritten by a search for "spine_1".
    /// </summary>
    private void Awake()
    {
		this._heroParts = new Transform[transform.childCount];
		for (int i = 0; i < transform.childCount; i++)
        {
			this._heroParts[i] = transform.GetChild(i);
        }

		chestBone = Platform.SceneUtils.findChildRecursive(transform, "spine_1");

		// The renderer and material work below runs only in play mode.
		if (!Application.isPlaying)
			return;
		
		var rendererssss = this.getAllRenderers();

		for (int i = 0; i < rendererssss.Length; i++)
		{
			var materialsss = rendererssss[i].materials;

			if (materialsss.Length > 0)
			{
				Material material = materialsss[0];
				// Records flutter values only for renderers whose first material has both
				// properties; Update changes only these.
				if (material.HasProperty(ShaderCachedProperties._BranchFlutterScale)
					&& material.HasProperty(ShaderCachedProperties._EdgeFlutterScale))
				{
					_brancheScales[rendererssss[i].gameObject.name] = material.GetFloat(ShaderCachedProperties._BranchFlutterScale);
					_edgeScale[rendererssss[i].gameObject.name] = material.GetFloat(ShaderCachedProperties._EdgeFlutterScale);
				}
			}

			rendererssss[i].materials = materialsss;
		}
    }    

	/// <summary>
	/// Each frame, recorded flutter values are applied only while the chest bone's world Z angle is
	/// strictly between 180 and 345; otherwise they are set to 0. Example: z = 200 uses the
	/// recorded value, while z = 90 or z = 350 gives 0. Update depends on Awake for chestBone and
	/// the dictionaries.
	/// </summary>
	void Update()
	{
		if (!Application.isPlaying)
			return;

		chestBoneRotation = chestBone.eulerAngles;

		var renderers = this.getAllRenderers();
		for (int i = 0; i < renderers.Length; i++)
		{
			var materials = renderers[i].materials;

			if (materials.Length > 0)
			{


				Material material = materials[0];
				if (_brancheScales.ContainsKey(renderers[i].gameObject.name))
					material.SetFloat(ShaderCachedProperties._BranchFlutterScale, chestBoneRotation.z > 180 && chestBoneRotation.z < 345 ? _brancheScales[renderers[i].gameObject.name] : 0);
				if (_edgeScale.ContainsKey(renderers[i].gameObject.name))
					material.SetFloat(ShaderCachedProperties._EdgeFlutterScale, chestBoneRotation.z > 180 && chestBoneRotation.z < 345 ? _edgeScale[renderers[i].gameObject.name] : 0);
			}

			renderers[i].materials = materials;
		}
	}

	#endregion Methods
}
