/*
 * Global map variant of RegionScreen that hides only the raids and clan buttons, and drives a
 * shader mask on the cabin map mesh from the number of opened regions.
 */
using Platform;
using UnityEngine;

namespace GameGUI
{
	public class GlobalMapScreen : RegionScreen
	{
		public override UIMode uiMode
		{
			get
			{
				return UIMode.All & ~UIMode.RaidsButton & ~UIMode.ClanButton;
			}
		}

		public override bool isProfileButtonAvalible { get { return true; } }

		public void setOpenedRegionCount(int count)
		{
			MeshRenderer mesh = SceneUtils.objectByName<MeshRenderer>("sc_global_captains_cabin_map_mesh");

			if (mesh == null)
				return;

			Material material = mesh.material;
			// Mask position is count minus one, so 3 opened regions set 2; mesh.material gives
			// this renderer its own material instance.
			material.SetFloat("_MaskPosition", count - 1);
		}
	}
}
