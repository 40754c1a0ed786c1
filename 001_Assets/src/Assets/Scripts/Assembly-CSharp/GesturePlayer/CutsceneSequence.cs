/*
 * Data model for cutscenes. A sequence carries heroes, hero filters, placement and a list of
 * shots. Shots carry heroes, links to further shots by key and a position. Heroes can infer a role
 * from their name. Copy constructors copy to different depths: some lists are cloned element-wise
 * and others are shared, as noted on each.
 */
using Data;
using System;
using System.Collections.Generic;

public class NamedCutsceneSequence
{
    public string sequenceName;
    public string fileName;
    public CutsceneSequence sequence;
}

public class CutsceneSequence
{
    public string name;
    public SequenceType sequenceType;
    public CutsceneSequenceCategory category;
    public float priority = 0f;
    public bool isSkipable;
    public bool isShooting;
    public string specialName;
    public List<CutsceneSequenceHero> heroes = new List<CutsceneSequenceHero>();
    public List<SequenceFilterHero> heroFilters = new List<SequenceFilterHero>();
    public BattleArena arena = BattleArena.All;
    public Position3D position = Position3D.zero();
    public List<SequenceShotBase> shots = new List<SequenceShotBase>();

    public CutsceneSequence() { }
    /// <summary>
    /// Heroes, filters and position are cloned, but shots is the same list as in the source, so
    /// editing it affects both sequences. The name comes from the argument, not the source.
    /// </summary>
    public CutsceneSequence(CutsceneSequence sequence, string name)
    {
        this.name = name;
        heroes = sequence.heroes.ConvertAll(x => new CutsceneSequenceHero(x));
        heroFilters = sequence.heroFilters.ConvertAll(x => new SequenceFilterHero(x));
        sequenceType = sequence.sequenceType;
        category = sequence.category;
        priority = sequence.priority;
        isSkipable = sequence.isSkipable;
        shots = sequence.shots;
        specialName = sequence.specialName;
        position = new Position3D(sequence.position);
        arena = sequence.arena;
        isShooting = sequence.isShooting;
    }
}

public class SequenceShotHero
{
    public string internalHeroName;
    public string heroName;
    public HeroRole heroRole = default(HeroRole);

    public SequenceShotHero() { }
    public SequenceShotHero(SequenceShotHero hero)
    {
        internalHeroName = hero.internalHeroName;
        heroRole = hero.heroRole;
        heroName = hero.heroName;
    }
    /// <summary>
    /// Only internalHeroName is set; heroName stays null. The role is inferred from the name.
    /// </summary>
    public SequenceShotHero(string heroName)
    {
        internalHeroName = heroName;
        heroRole = getUsualHeroRole(internalHeroName);
    }

    /// <summary>
    /// Finds the first HeroRole name, in declaration order, that the hero name contains, ignoring
    /// case. It parses that name back to the enum. If none matches, the role stays Attacker.
    /// </summary>
    private HeroRole getUsualHeroRole(string heroName)
    {
        HeroRole role = HeroRole.Attacker;

        string[] roleNames = Enum.GetNames(typeof(HeroRole));
        string roleName = Array.Find(roleNames, (string name) => heroName.ToLower().Contains(name.ToLower()));
        if (!string.IsNullOrEmpty(roleName)) {
            role = (HeroRole)Enum.Parse(typeof(HeroRole), roleName);
        }

        return role;
    } 

    /// <summary>
    /// Compares against lowercased role names with an exact match. internalHeroName is not
    /// lowercased here, so only an all-lowercase name can match.
    /// </summary>
    public bool isUsualRole()
    {
        string[] roleNames = Enum.GetNames(typeof(HeroRole));
        roleNames = Array.ConvertAll(roleNames, name => name.ToLower());
        return ((IList<string>)roleNames).Contains(internalHeroName);
    }
}

public class SequenceFilterHero : SequenceShotHero
{
    public enum FilterType
    {
        OnlyFor,
        Exclude,
        NamedOrEmpty
    }

    /// <summary>
    /// Defaults to OnlyFor, the first enum value.
    /// </summary>
    public SequenceFilterHero.FilterType filterType;

    public SequenceFilterHero() { }

    public SequenceFilterHero(SequenceFilterHero hero) : base(hero)
    {
        filterType = hero.filterType;
    }
}

public class SequenceShotBase
{
    public string shotPath;
    public bool playShot;
    public bool reverse;
    public bool useCutsceneHeroes;
    public bool setDeadHeroes;

    public List<SequenceShotHero> heroes = new List<SequenceShotHero>();
    public List<SequenceShotHero> cutsceneHeroes = new List<SequenceShotHero>();
    public Dictionary<string, List<SequenceShotBase>> links = new Dictionary<string, List<SequenceShotBase>>();
    public Position3D position = new Position3D();

    public SequenceShotBase() { }

    /// <summary>
    /// Heroes are cloned per element. links gets a new dictionary, but the shot lists inside it are
    /// shared. cutsceneHeroes is not carried over and starts as a new empty list.
    /// </summary>
    public SequenceShotBase(SequenceShotBase sequenceShot)
    {
        heroes = sequenceShot.heroes.ConvertAll(x => new SequenceShotHero(x));
        links = new Dictionary<string, List<SequenceShotBase>>(sequenceShot.links);
        shotPath = sequenceShot.shotPath;
        reverse = sequenceShot.reverse;
        position = sequenceShot.position;
        playShot = sequenceShot.playShot;
        useCutsceneHeroes = sequenceShot.useCutsceneHeroes;
        setDeadHeroes = sequenceShot.setDeadHeroes;
    }
}

public class SequenceShot : SequenceShotBase
{
    public float chance = 1f; 
    public bool isQTEScene;
    public bool isWinShot;
    /// <summary>
    /// Readonly, so it is fixed at construction: true for the parameterless constructor, and rolled
    /// once from chance in the copy constructor.
    /// </summary>
    public readonly bool isChanceSuccess = true;

    public SequenceShot() : base() { }

    public SequenceShot(SequenceShot shot)
        : base(shot)
    {
        chance = shot.chance;
        isQTEScene = shot.isQTEScene;
        isWinShot = shot.isWinShot;
        // Built from the current millisecond (0 to 999), so copies made within the same
        // millisecond get identical generator input.
        RandomWithChance rnd = new RandomWithChance(System.DateTime.Now.Millisecond);
        isChanceSuccess = rnd.isChanceSuccess(chance);
    }
}
