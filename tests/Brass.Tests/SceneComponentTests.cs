using BrassUnity;
using UnityEngine;
using Xunit;

namespace Brass.Tests
{
	public class SceneComponentTests
	{
		[Fact]
		public void FadeOutTweensTheSpriteToOpaqueThenCallsBack()
		{
			FadeController fade = new GameObject("FadeObject").AddComponent<FadeController>();
			fade.SetColor(new Color(0, 0, 0, 0));
			bool calledBack = false;

			fade.FadeOut(() => calledBack = true);
			Engine.RunFor(GameUIProperties.FadeOutDurationBetweenScenes / 2);
			float halfway = fade.GetComponent<tk2dSlicedSprite>().color.a;
			Engine.RunFor(GameUIProperties.FadeOutDurationBetweenScenes);

			Assert.InRange(halfway, 0.01f, 0.99f);
			Assert.Equal(1f, fade.GetComponent<tk2dSlicedSprite>().color.a);
			Assert.True(calledBack);
		}
	}
}
