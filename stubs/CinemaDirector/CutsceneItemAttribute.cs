// Stand-in for the Cinema Director runtime ([CutsceneItem]: names an item in the editor's menus).
using System;

namespace CinemaDirector
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class CutsceneItemAttribute : Attribute
	{
		public string Category { get; }
		public string Label { get; }
		// A CutsceneItemGenre: that enum is declared by the game.
		public object Genre { get; }

		public CutsceneItemAttribute(string category, string label, object genre)
		{
			Category = category;
			Label = label;
			Genre = genre;
		}
	}
}
