/*
 * Loads the named sequences listed in the sequences index resource and finds which of them use a
 * given shot. Each top-level shot is searched together with all of its linked shots, recursively,
 * by matching part of the shot path.
 */
using System;
using System.Collections.Generic;
using Game.Sequences;
using Platform;
using UnityEngine;

[ExecuteInEditMode]
public class SequnceChecker : MonoBehaviour
{
	private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
	private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();

	private const string SequenceFolderName = "BattleScenes/Sequences";
	private const string SequenceIndexFileName = "index";

	private SequenceImporter _sequenceImporter;

	private bool _hasDamaged;
	private string _sequenceInfo;

	/// <summary>
	/// A new importer is created on every load, with its loaded-files logging turned off.
	/// </summary>
	private void init()
	{
		_sequenceImporter = new SequenceImporter(_log.instance, _resourceManager.instance);
		_sequenceImporter.setLoadedFilesLog(false);
	}

	[ContextMenu("Check Shots")]
	private void CheckSequence()
	{
		getActualSequences();
	}

	/// <summary>
	/// A sequence is added once per top-level shot that matches, so it can appear more than once.
	/// </summary>
	public List<NamedCutsceneSequence> findSequences(string shotName)
	{
		List<NamedCutsceneSequence> sequences = getActualSequences();
		List<NamedCutsceneSequence> result = new List<NamedCutsceneSequence>();
		for(int i = 0; i < sequences.Count; i++)
		{
			foreach(SequenceShotBase shot in sequences[i].sequence.shots)
			{
				if(findShot(shot, shotName))
				{
					result.Add(sequences[i]);
				}
			}
		}

		return result;
	}

	public List<NamedCutsceneSequence> getActualSequences()
	{
		init();
		return _sequenceImporter.loadNamedSequences(SequenceFolderName, SequenceIndexFileName);
	}

	/// <summary>
	/// Linked shots are searched depth first and any match returns true at once; otherwise the
	/// shot's own path is checked with a case-sensitive substring match.
	/// </summary>
	private bool findShot(SequenceShotBase shot, string shotToFindName)
	{
		bool result = false;
		foreach(KeyValuePair<string, List<SequenceShotBase>> shortBaseses in shot.links)
		{
			for(int i = 0; i < shortBaseses.Value.Count; i++)
			{
				result = findShot(shortBaseses.Value[i], shotToFindName);
				if(result)
				{
					return result;
				}
			}
		}

		return shot.shotPath.Contains(shotToFindName);
	}
}
