using System;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace VM.MVVM.Tests
{
	public class RankContent : VMDescriptiveTooltipContent
	{
		public int Calls;

		public void ShowRank(int rank)
		{
			Calls++;
		}
	}

	public class TooltipTests : SceneTest
	{
		private readonly VMFixedTooltipData Data = ScriptableObject.CreateInstance<VMFixedTooltipData>();
		private readonly VMFixedTooltipController Controller;
		private readonly VMFixedTooltipView View;
		private readonly HeroViewModel Hero;

		public TooltipTests()
		{
			SetSerialized(Installer, "TooltipData", Data);
			Controller = Child("Tooltips", Canvas.transform).AddComponent<VMFixedTooltipController>();
			Controller.TooltipContentRoot = Child("Contents", Controller.transform).transform;
			Controller.TooltipContentRoot.gameObject.SetActive(false);
			View = Child("View", Controller.transform).AddComponent<VMFixedTooltipView>();
			View.gameObject.SetActive(false);
			View.RectTransform.sizeDelta = new Vector2(200, 100);
			Controller.BasicTooltipView = View;
			Controller.NestableTooltipView = Prefab("Nestable", typeof(VMNestableTooltipView)).GetComponent<VMNestableTooltipView>();
			Controller.NestableTooltipRoot = Child("Nested", Controller.transform).transform;
			Controller.FavorToolitpDisplayOnTop = true;
			Hero = Child("Hero", Canvas.transform).AddComponent<HeroViewModel>();
		}

		/// <summary>
		/// Content prefab: a wrapper of HeroViewModel, a label bound to its Name and a note for the plain text.
		/// </summary>
		private static VMFixedTooltipContent HeroContent()
		{
			var content = Prefab("Content", typeof(VMFixedTooltipContent), typeof(MVVMViewModelWrapper));
			SetSerialized(content.GetComponent<MVVMViewModelWrapper>(), "WrappingTypeName", typeof(HeroViewModel).AssemblyQualifiedName);
			var label = Child("Label", content.transform, typeof(TextMeshProUGUI)).AddComponent<MVVMBindTextMeshPro>();
			label.Source = Choose<Tuple<Component, string>>(label.GetViewModelProperties(), "Content/Name");
			SetSerialized(content.GetComponent<VMFixedTooltipContent>(), "Text", Child("Note", content.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
			return content.GetComponent<VMFixedTooltipContent>();
		}

		private MVVMBindFixedTooltip Element(float x, float y, GameObject element = null)
		{
			element = element ?? Child("Element", Hero.transform);
			element.transform.SetParent(Hero.transform);
			element.transform.position = new Vector3(x, y, 0);
			if (element.transform is RectTransform rect)
			{
				rect.sizeDelta = new Vector2(40, 20);
			}
			var tooltip = element.AddComponent<MVVMBindFixedTooltip>();
			tooltip.Source = Choose<Tuple<Component, string>>(tooltip.GetViewModelProperties(), "Hero/Self");
			SetSerialized(tooltip, "ContentPrefab", HeroContent());
			return tooltip;
		}

		private static Vector3 ShowAndHide(MVVMBindFixedTooltip tooltip)
		{
			tooltip.OnPointerEnter(new PointerEventData());
			StandInHost.Frame();
			Vector3 position = tooltip.Content().transform.parent.position;
			tooltip.OnPointerExit(new PointerEventData());
			return position;
		}

		private static string[] Texts(Component content)
		{
			return Array.ConvertAll(content.GetComponentsInChildren<TextMeshProUGUI>(true), text => text.text);
		}

		[Fact]
		public void PointerEnterShowsBoundContentBesideElementInsideCanvas()
		{
			var tooltip = Element(760, 580);
			Activate();
			Hero.Set(new Hero { Name = "Ann" });

			tooltip.OnPointerEnter(new PointerEventData());
			StandInHost.Frame();
			Assert.True(View.gameObject.activeInHierarchy);
			Assert.Same(View.transform, tooltip.Content().transform.parent);
			Assert.Equal("Ann", Texts(tooltip.Content())[0]);
			Assert.Equal(new Vector3(700, 520, 0), View.transform.position);
			StandInHost.Frame();
			Assert.Equal(new Vector3(700, 520, 0), View.transform.position);
			tooltip.OnPointerExit(new PointerEventData());
			Assert.False(View.gameObject.activeSelf);
		}

		[Fact]
		public void NestingGivesTooltipItsOwnViewAndCursorTooltipStillShowsItsContent()
		{
			Data.EnableTooltipNesting = true;
			var tooltip = Element(400, 300);
			var cursor = Element(0, 0, new GameObject("Cursor"));
			Activate();
			Hero.Set(new Hero { Name = "Ann" });

			tooltip.OnPointerEnter(new PointerEventData());
			StandInHost.Frame();
			var view = tooltip.Content().transform.parent;
			Assert.NotNull(view.GetComponent<VMNestableTooltipView>());
			Assert.Same(Controller.NestableTooltipRoot, view.parent);
			Assert.True(view.gameObject.activeInHierarchy);
			Assert.False(View.gameObject.activeSelf);
			tooltip.OnPointerExit(new PointerEventData());
			Input.mousePosition = new Vector3(300, 200, 0);
			cursor.OnPointerEnter(new PointerEventData());
			StandInHost.Frame();
			Assert.True(cursor.Content().transform.parent.gameObject.activeInHierarchy);
		}

		[Fact]
		public void ElementWithoutRectTransformShowsSpecialTooltipAtPointer()
		{
			var tooltip = Element(0, 0, new GameObject("Cursor"));
			var other = Element(400, 300);
			tooltip.Orientation = ETooltipOrientation.RIGHT;
			Activate();
			Hero.Set(new Hero { Name = "Ann" });
			Input.mousePosition = new Vector3(300, 200, 0);

			tooltip.OnPointerEnter(new PointerEventData());
			StandInHost.Frame();
			Assert.True(View.gameObject.activeSelf);
			Assert.Equal(new Vector3(400, 200, 0), View.transform.position);
			StandInHost.Frame();
			Assert.Equal(new Vector3(400, 200, 0), View.transform.position);
			other.OnPointerEnter(new PointerEventData());
			StandInHost.Frame();
			Assert.False(other.IsShown);
			tooltip.HideTooltip();
			Assert.False(View.gameObject.activeSelf);
		}

		[Fact]
		public void TooltipShownAtTargetRectTransformHidesOnPointerExit()
		{
			var tooltip = Element(0, 0, new GameObject("Icon"));
			SetSerialized(tooltip, "TargetRectTransform", Child("Target", Hero.transform).transform);
			Activate();
			Hero.Set(new Hero { Name = "Ann" });

			tooltip.OnPointerEnter(new PointerEventData());
			StandInHost.Frame();
			Assert.True(View.gameObject.activeSelf);
			tooltip.OnPointerExit(new PointerEventData());
			Assert.False(View.gameObject.activeSelf);
		}

		[Fact]
		public void TextIsSetReplacedAndVisibilityBlocksShowing()
		{
			var tooltip = Element(400, 300);
			Activate();
			Hero.Set(new Hero { Name = "Ann" });

			tooltip.SetText("Hi NAME");
			tooltip.ReplaceText("NAME", "you").SetTooltipVisibility(false).OnPointerEnter(new PointerEventData());
			StandInHost.Frame();
			Assert.False(View.gameObject.activeSelf);
			tooltip.SetTooltipVisibility(true).OnPointerEnter(new PointerEventData());
			StandInHost.Frame();
			Assert.Equal("Hi you", Texts(tooltip.Content())[1]);
			tooltip.ReplaceText("you", "all");
			Assert.Equal("Hi you", Texts(tooltip.Content())[1]);
			tooltip.SetTextInGame();
			Assert.Equal("Hi all", Texts(tooltip.Content())[1]);
		}

		[Fact]
		public void SideIsTopThenBottomThenInspectorsAndViewStaysInsideCanvas()
		{
			var middle = Element(400, 300);
			middle.Orientation = ETooltipOrientation.LEFT;
			var topLeft = Element(30, 580);
			var tall = Element(100, 500);
			tall.Orientation = ETooltipOrientation.RIGHT;
			Activate();
			Hero.Set(new Hero { Name = "Ann" });

			Assert.Equal(new Vector3(400, 360, 0), ShowAndHide(middle));
			Controller.FavorToolitpDisplayOnTop = false;
			Assert.Equal(new Vector3(280, 300, 0), ShowAndHide(middle));
			Assert.Equal(new Vector3(100, 520, 0), ShowAndHide(topLeft));
			View.RectTransform.sizeDelta = new Vector2(200, 560);
			Assert.Equal(new Vector3(220, 320, 0), ShowAndHide(tall));
		}

		/// <summary>
		/// A VMFixedTooltip whose descriptive content is filled from a description: title with a NAME
		/// parameter, translated description, and a direct set of Level into RankContent.ShowRank.
		/// </summary>
		private VMFixedTooltip DescribedTooltip(params string[] missingParameters)
		{
			Child("Language", Scene.transform).AddComponent<LanguageSource>().mSource.mDictionary["hero/about"] = "A hero";
			var content = Prefab("Descriptive", typeof(RankContent)).GetComponent<RankContent>();
			SetSerialized(content, "TitleText", Child("Title", content.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
			SetSerialized(content, "DescriptionText", Child("About", content.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
			var element = Child("Element", Hero.transform);
			var tooltip = element.AddComponent<VMFixedTooltip>();
			SetSerialized(tooltip, "ContentPrefab", content);

			var description = ScriptableObject.CreateInstance<MVVMTooltipDescription>();
			description.WrappingType = typeof(HeroViewModel);
			description.Title = "Hero {[NAME]}";
			SetSerialized(description, "Description_UseTranslation", true);
			SetSerialized(description, "Description_TranslationKey", "hero/about");
			foreach (string name in missingParameters)
			{
				CallPrivate(description, "AddParameter", name);
				SetSerialized(description.Parameters[name], "Property", "Nope");
			}
			CallPrivate(description, "AddParameter", "NAME");
			SetSerialized(description.Parameters["NAME"], "Property", "Name");
			CallPrivate(description, "AddDirectSet");
			description.DirectSets[0].ContentType = typeof(RankContent);
			SetSerialized(description.DirectSets[0], "Property", "Level");
			SetSerialized(description.DirectSets[0], "SetMethod", "ShowRank");

			var binding = element.AddComponent<MVVMBindTooltipDescription>();
			SetSerialized(binding, "FixedTooltip", tooltip);
			SetSerialized(binding, "TooltipDescription", description);
			binding.Source = Choose<Tuple<Component, string>>(binding.GetViewModelProperties(), "Hero/Self");
			return tooltip;
		}

		[Fact]
		public void DescriptionFillsTooltipContentWhenItShows()
		{
			var tooltip = DescribedTooltip();
			Activate();
			Hero.Set(new Hero { Name = "Ann", Level = 3 });

			var content = tooltip.Content<RankContent>();
			Assert.Equal(new string[] { null, null }, Texts(content));
			tooltip.OnPointerEnter(new PointerEventData());
			Assert.Equal(new[] { "Hero Ann", "A hero" }, Texts(content));
			Assert.Equal(1, content.Calls);
		}

		[Fact]
		public void DescriptionWithoutViewModelStillFillsContentAndDirectSets()
		{
			var tooltip = DescribedTooltip();
			SetSerialized(tooltip.GetComponent<MVVMBindTooltipDescription>(), "ViewModel", null);
			Activate();

			tooltip.OnPointerEnter(new PointerEventData());
			Assert.Equal("A hero", Texts(tooltip.Content())[1]);
			Assert.Equal(1, tooltip.Content<RankContent>().Calls);
		}

		[Fact]
		public void DeferredRefreshRunsOnceAndMissingParameterIsSkipped()
		{
			var tooltip = DescribedTooltip("LOST");
			Activate();

			Hero.Set(new Hero { Name = "Ann" });
			Hero.Set(new Hero { Name = "Bob" });
			Hero.Set(new Hero { Name = "Cid" });
			tooltip.OnPointerEnter(new PointerEventData());
			Assert.Equal(1, tooltip.Content<RankContent>().Calls);
			Assert.Equal("Hero Cid", Texts(tooltip.Content())[0]);
			Assert.Contains("No Property [Nope]", Log);
		}
	}
}
