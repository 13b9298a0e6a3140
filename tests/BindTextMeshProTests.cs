using TMPro;
using UnityEngine;
using Xunit;

namespace VM.MVVM.Tests
{
	public class BindTextMeshProTests : SceneTest
	{
		[Fact]
		public void StringPropertyIsShownAsText()
		{
			var hero = Child("Hero", Canvas.transform).AddComponent<HeroViewModel>();
			var binding = Child("Label", hero.transform, typeof(TextMeshProUGUI)).AddComponent<MVVMBindTextMeshPro>();
			binding.Source = Choose<System.Tuple<Component, string>>(binding.GetViewModelProperties(), "Hero/Name");
			Activate();

			hero.Set(new Hero { Name = "Ann" });
			Assert.Equal("Ann", binding.GetComponent<TextMeshProUGUI>().text);
			hero.Set(new Hero { Name = "Bob" });
			Assert.Equal("Bob", binding.GetComponent<TextMeshProUGUI>().text);
		}
	}
}
