using Game.Tests.Utilities;
using GameGraphics;
using UnityEngine;
using Xunit;

namespace Game.Tests.Graphics
{
	/// <summary>The shader warm-up helper that the game instantiates once GameController has finished loading.</summary>
	public class ShadersWarmUpTests
	{
		[Fact]
		public void the_end_of_loading_instantiates_the_shader_warm_up_helper()
		{
			using (ServerStart start = new ServerStart())
			{
				Assert.True(start.toFirstRegion());
				// Reaching the first region means loading has finished, so the helper has to exist
				// by then.
				Assert.NotNull(Object.FindObjectOfType<ShadersWarmUpHelper>());
			}
		}
	}
}
