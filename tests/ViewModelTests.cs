using System;
using TMPro;
using UnityEngine;
using Xunit;

namespace VM.MVVM.Tests
{
	public class ViewModelTests : SceneTest
	{
		private static TextMeshProUGUI Label(Component owner, string source)
		{
			var binding = Child("Label", owner.transform, typeof(TextMeshProUGUI)).AddComponent<MVVMBindTextMeshPro>();
			binding.Source = Choose<Tuple<Component, string>>(binding.GetViewModelProperties(), source);
			return binding.GetComponent<TextMeshProUGUI>();
		}

		[Fact]
		public void BatchedChangesAreShownAtTheFlushUnlessForced()
		{
			var hero = Child("Hero", Canvas.transform).AddComponent<HeroViewModel>();
			var forced = Child("Forced", Canvas.transform).AddComponent<HeroViewModel>();
			forced.ForceImmediatelyRefreshing = true;
			var heroText = Label(hero, "Hero/Name");
			var forcedText = Label(forced, "Forced/Name");
			Activate();
			MVVMViewModel.RefreshAllNeededViewsEnabled = true;

			hero.Set(new Hero { Name = "Ann" });
			forced.Set(new Hero { Name = "Bob" });
			Assert.Null(heroText.text);
			Assert.Equal("Bob", forcedText.text);
			MVVMViewModel.RefreshAllNeededViews();
			Assert.Equal("Ann", heroText.text);
		}

		[Fact]
		public void FlushNotifiesLiveSetModelsOnceAndLogsThrowingListeners()
		{
			var models = new HeroViewModel[4];
			var calls = new int[4];
			for (int i = 0; i < 4; i++)
			{
				int index = i;
				models[i] = Child("Hero" + i, Canvas.transform).AddComponent<HeroViewModel>();
				models[i].EventViewModelChanged += () => calls[index]++;
			}
			models[0].EventViewModelChanged += () => throw new InvalidOperationException("boom");
			Activate();
			MVVMViewModel.RefreshAllNeededViewsEnabled = true;

			foreach (var model in models)
			{
				model.Set(new Hero());
			}
			models[1].Set(new Hero());
			models[2].Set(null);
			UnityEngine.Object.Destroy(models[3].gameObject);
			MVVMViewModel.RefreshAllNeededViews();
			Assert.Equal(new[] { 1, 1, 0, 0 }, calls);
			Assert.Contains("Error: System.InvalidOperationException: boom", Log);
		}

		[Fact]
		public void WrappedBindingFollowsOnlyTheViewModelSetLast()
		{
			var wrapper = Child("Slot", Canvas.transform).AddComponent<MVVMViewModelWrapper>();
			SetSerialized(wrapper, "WrappingTypeName", typeof(HeroViewModel).AssemblyQualifiedName);
			var text = Label(wrapper, "Slot/Name");
			var first = Child("First", Canvas.transform).AddComponent<HeroViewModel>();
			var second = Child("Second", Canvas.transform).AddComponent<HeroViewModel>();
			Activate();

			first.Set(new Hero { Name = "Ann" });
			wrapper.Set(first);
			Assert.Equal("Ann", text.text);
			second.Set(new Hero { Name = "Bob" });
			wrapper.Set(second);
			Assert.Equal("Bob", text.text);
			first.Set(new Hero { Name = "Cid" });
			Assert.Equal("Bob", text.text);
			second.Set(new Hero { Name = "Dan" });
			Assert.Equal("Dan", text.text);
		}
	}
}
