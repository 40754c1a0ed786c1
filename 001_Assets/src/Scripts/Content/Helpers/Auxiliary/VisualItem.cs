using UnityEngine;
using System;

namespace Common
{
	/// <summary>
	/// Switcher item for switching between pagination items in PaginationDisplayer.
	/// </summary>
	public interface IVisualItem
	{
		void showVisualItem();
		void destroyVisualItem();
	}


	/// <summary>
	/// Interface for segues between IVisualItems in VisualItemDisplayer.
	/// </summary>
	public interface IVisualItemSegue
	{
		/// <summary>
		/// segue reports completion through onDone; jump takes no callback.
		/// </summary>
		void segue(Action onDone);
		void jump();
	}


	public interface IVisualItemSegueFactory
	{
		/// <summary>
		/// reverse is false when omitted.
		/// </summary>
		IVisualItemSegue createSegue(IVisualItem first, IVisualItem second, bool reverse = false);
	}
}
