using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace VM.MVVM.Tests
{
	public class InspectorTests : SceneTest
	{
		[Fact]
		public void DropdownsListMarkedMembersNearestFirst()
		{
			var party = Child("Party", Canvas.transform).AddComponent<MVVMViewModelWrapper>();
			SetSerialized(party, "WrappingTypeName", typeof(HeroViewModel).AssemblyQualifiedName);
			var hero = Child("Hero", party.transform).AddComponent<HeroViewModel>();
			var view = Child("View", hero.transform, typeof(Toggle), typeof(Image));
			var twoWay = view.AddComponent<MVVMBindTwoWayProperty>();
			var method = view.AddComponent<MVVMBindMethod>();

			Assert.Equal(new[] { "Hero/Alive", "Party/Alive" }, Texts(view.AddComponent<MVVMBindActivateGameObject>().GetViewModelProperties()));
			Assert.Equal(new[] { "Hero/Name", "Party/Name" }, Texts(MVVMTools.GetViewModelProperties(view.transform, p => p.PropertyType == typeof(string))));
			Assert.DoesNotContain("Hero/Unmarked", Texts(twoWay.GetViewModelProperties()));
			Assert.Equal(new[] { "Hero/Heal", "Party/Heal" }, Texts(method.GetViewModelMethods()));
			Assert.Equal(new[] { "Image/color" }, Texts(view.AddComponent<MVVMBindColor>().GetViewComponentProperties()));
			Assert.Equal(new[] { "Image/sprite" }, Texts(view.AddComponent<MVVMBindSprite>().GetViewComponentProperties()));
			Assert.Equal(new[] { "Toggle/onValueChanged" }, Texts(method.GetViewEventProperties()));
			Assert.Contains("HeroViewModel", Texts(MVVMTools.GetAllBindingTypes()));
			Assert.Contains("ItemViewModel", Texts(MVVMViewModelWrapper.GetAllBindingTypes()));
		}

		[Fact]
		public void BindingsStoredUnderOldNamesResolveToTheRenamedMembers()
		{
			var hero = Child("Hero", Canvas.transform).AddComponent<HeroViewModel>();
			var view = Child("View", hero.transform, typeof(TextMeshProUGUI), typeof(Toggle));
			var level = view.AddComponent<MVVMBindProperty>();
			SetSerialized(level, "ViewModelPropertyName", "Rank");
			SetSerialized(level, "ViewModel", hero);
			level.Destination = Choose<Tuple<Component, PropertyInfo>>(level.GetViewComponentProperties(), "TextMeshProUGUI/text");
			var heal = view.AddComponent<MVVMBindMethod>();
			SetSerialized(heal, "ViewModelMethodName", "Cure");
			SetSerialized(heal, "ViewModel", hero);
			heal.Event = Choose<Tuple<Component, MemberInfo>>(heal.GetViewEventProperties(), "Toggle/onValueChanged");
			Activate();

			var model = new Hero { Level = 3 };
			hero.Set(model);
			view.GetComponent<Toggle>().isOn = true;
			Assert.Equal("3", view.GetComponent<TextMeshProUGUI>().text);
			Assert.Equal(1, model.Heals);
			Assert.Equal("Level", level.Source.Item2);
			Assert.Equal("Heal", heal.Source.Item2);
		}
	}
}
