/*
 * Holds a map from tournament id to a saved place and persists it as a local file through the game
 * model. The map is loaded on the first access to saved and then kept in memory. Callers change
 * the map directly and call save to write it back.
 */
using System.Collections.Generic;

using Game;

namespace GameGUI.Windows.Tournament
{
	public class TournamentPlacesSaver
	{
		private class UserPlacesSave
		{
			public Dictionary<string, int> value;
		}

		private const string PlacesFileName = "tournaments_places.json";

		private readonly IGameModel _gameModel;

		private Dictionary<string, int> _save;
		public Dictionary<string, int> saved => _save = _save ?? loadFile();
		
		public TournamentPlacesSaver(IGameModel gameModel)
		{
			_gameModel = gameModel;
		}

		public void save()
		{
			_gameModel.localSave(new UserPlacesSave { value = saved }, PlacesFileName);
		}

		private Dictionary<string, int> loadFile()
		{
			var fileData = _gameModel.localLoad<UserPlacesSave>(PlacesFileName);
			// A missing file gives an empty map to start from.
			return fileData == null ? new Dictionary<string, int>() : fileData.value;
		}
	}
}
