using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace VM.MVVM.Tests
{
	public class Card
	{
		public float Ratio;
		public Color Tint;
		public Sprite Icon;
	}

	public class CardViewModel : MVVMGenericDefaultViewModel<Card>
	{
		[MVVMBiding] public float Ratio => Model.Ratio;
		[MVVMBiding] public Color Tint => Model.Tint;
		[MVVMBiding] public Sprite Icon => Model.Icon;
	}

	public class PairEvent : UnityEvent<int, string>
	{
	}

	public class Gauge : MonoBehaviour
	{
		public int Whole { get; set; }
		public float Amount { get; set; }
		public string Label { get; set; }
		public bool On { get; set; }
		public PairEvent Changed { get; } = new PairEvent();
		public UnityEvent Moved = new UnityEvent();
		public UnityEngine.Object Asset { get; set; }
	}

	public class HeroView : MonoBehaviour, IView<HeroViewModel>
	{
		public string Text;
		public void Set(HeroViewModel viewModel) => Text = viewModel.Name;
	}

	public class HeroName : MVVMBindGeneric<HeroViewModel>
	{
		public string Text;
		protected override void OnViewModelChanged() => Text = ViewModel.Name;
	}

	public class BindPropertyTests : SceneTest
	{
		private readonly HeroViewModel hero;

		public BindPropertyTests()
		{
			hero = Child("Hero", Canvas.transform).AddComponent<HeroViewModel>();
		}

		private T Bind<T>(string source, params Type[] view) where T : MVVMBindAbstract
		{
			var binding = Child("View", hero.transform, view).AddComponent<T>();
			binding.Source = Choose<Tuple<Component, string>>(binding.GetViewModelProperties(), source);
			return binding;
		}

		private T Show<T>(string source, Type view, string destination) where T : MVVMBindProperty
		{
			var binding = Bind<T>(source, view);
			binding.Destination = Choose<Tuple<Component, PropertyInfo>>(binding.GetViewComponentProperties(), destination);
			return binding;
		}

		[Fact]
		public void PropertyIsCopiedToComponentProperty()
		{
			var label = Show<MVVMBindProperty>("Hero/Level", typeof(TextMeshProUGUI), "TextMeshProUGUI/text").GetComponent<TextMeshProUGUI>();
			Activate();

			hero.Set(new Hero { Level = 7 });
			Assert.Equal("7", label.text);
		}

		[Fact]
		public void ColorAndSpriteReachImage()
		{
			var card = hero.gameObject.AddComponent<CardViewModel>();
			var tint = Show<MVVMBindColor>("Hero/Tint", typeof(Image), "Image/color");
			var icon = Show<MVVMBindSprite>("Hero/Icon", typeof(Image), "Image/sprite");
			Activate();

			var sprite = new Sprite();
			card.Set(new Card { Tint = new Color(1, 0, 0), Icon = sprite });
			Assert.Equal(new Color(1, 0, 0), tint.GetComponent<Image>().color);
			Assert.Same(sprite, icon.GetComponent<Image>().sprite);
		}

		[Fact]
		public void ValuesAreConvertedBetweenIntFloatAndString()
		{
			var card = hero.gameObject.AddComponent<CardViewModel>();
			var whole = Show<MVVMBindProperty>("Hero/Name", typeof(Gauge), "Gauge/Whole").GetComponent<Gauge>();
			var amount = Show<MVVMBindProperty>("Hero/Level", typeof(Gauge), "Gauge/Amount").GetComponent<Gauge>();
			var label = Show<MVVMBindProperty>("Hero/Ratio", typeof(Gauge), "Gauge/Label").GetComponent<Gauge>();
			Activate();

			hero.Set(new Hero { Name = "42", Level = 3 });
			card.Set(new Card { Ratio = 2.5f });
			Assert.Equal(42, whole.Whole);
			Assert.Equal(3f, amount.Amount);
			Assert.Equal(2.5f.ToString(), label.Label);
		}

		[Fact]
		public void DerivedValueReachesBaseTypedPropertyAndNullGivesValueTypeItsDefault()
		{
			var card = hero.gameObject.AddComponent<CardViewModel>();
			var asset = Show<MVVMBindProperty>("Hero/Icon", typeof(Gauge), "Gauge/Asset").GetComponent<Gauge>();
			var whole = Show<MVVMBindProperty>("Hero/Name", typeof(Gauge), "Gauge/Whole").GetComponent<Gauge>();
			Activate();

			var sprite = new Sprite();
			card.Set(new Card { Icon = sprite });
			hero.Set(new Hero { Name = "42" });
			hero.Set(new Hero());
			Assert.Same(sprite, asset.Asset);
			Assert.Equal(0, whole.Whole);
		}

		[Fact]
		public void TwoWayPropertyWritesViewChangesBack()
		{
			var way = Show<MVVMBindTwoWayProperty>("Hero/Alive", typeof(Toggle), "Toggle/isOn");
			var changed = Choose<Tuple<Component, MemberInfo>>(way.GetViewEventProperties(), "Toggle/onValueChanged");
			way.Event = changed;
			Assert.Equal(changed, way.Event);
			Activate();

			var model = new Hero { Alive = true };
			hero.Set(model);
			var toggle = way.GetComponent<Toggle>();
			Assert.True(toggle.isOn);
			toggle.isOn = false;
			Assert.False(model.Alive);
		}

		[Fact]
		public void TwoArgumentEventIsBound()
		{
			var way = Show<MVVMBindTwoWayProperty>("Hero/Alive", typeof(Gauge), "Gauge/On");
			way.Event = Choose<Tuple<Component, MemberInfo>>(way.GetViewEventProperties(), "Gauge/Changed");
			Activate();

			var model = new Hero();
			hero.Set(model);
			var gauge = way.GetComponent<Gauge>();
			gauge.On = true;
			gauge.Changed.Invoke(1, "one");
			Assert.True(model.Alive);
			Assert.DoesNotContain("Error", Log);
		}

		[Fact]
		public void EventsHeldInFieldsAreBound()
		{
			var way = Show<MVVMBindTwoWayProperty>("Hero/Alive", typeof(Gauge), "Gauge/On");
			way.Event = Choose<Tuple<Component, MemberInfo>>(way.GetViewEventProperties(), "Gauge/Moved");
			var heal = way.gameObject.AddComponent<MVVMBindMethod>();
			heal.Event = Choose<Tuple<Component, MemberInfo>>(heal.GetViewEventProperties(), "Gauge/Moved");
			heal.Source = Choose<Tuple<Component, string>>(heal.GetViewModelMethods(), "Hero/Heal");
			Activate();

			var model = new Hero();
			hero.Set(model);
			var gauge = way.GetComponent<Gauge>();
			gauge.On = true;
			gauge.Moved.Invoke();
			Assert.True(model.Alive);
			Assert.Equal(1, model.Heals);
		}

		[Fact]
		public void BoolActivatesTarget()
		{
			var target = Child("Badge", Canvas.transform);
			SetSerialized(Bind<MVVMBindActivateGameObject>("Hero/Alive"), "Target", target);
			Activate();

			hero.Set(new Hero { Alive = false });
			Assert.False(target.activeSelf);
			hero.Set(new Hero { Alive = true });
			Assert.True(target.activeSelf);
		}

		[Fact]
		public void ValueIsSetOnPropertyView()
		{
			var caption = Child("Caption", Canvas.transform, typeof(Caption));
			SetSerialized(Bind<MVVMBindPropertyView>("Hero/Name"), "DestinationGameObject", caption);
			Activate();

			hero.Set(new Hero { Name = "Ann" });
			Assert.Equal("Ann", caption.GetComponent<TextMeshProUGUI>().text);
		}

		[Fact]
		public void WholeViewModelIsSetOnView()
		{
			var binding = Child("Binding", hero.transform).AddComponent<MVVMBindView>();
			var view = Child("View", Canvas.transform).AddComponent<HeroView>();
			binding.Destination = view;
			binding.Source = hero;
			Activate();

			hero.Set(new Hero { Name = "Ann" });
			Assert.Equal("Ann", view.Text);
		}

		[Fact]
		public void ValueIsSetOnOtherViewModel()
		{
			var item = Child("Item", Canvas.transform).AddComponent<ItemViewModel>();
			SetSerialized(Bind<MVVMBindViewModel>("Hero/Name"), "ViewModelToBind", item);
			Activate();

			hero.Set(new Hero { Name = "Ann" });
			Assert.Equal("Ann", item.Name);
		}

		[Fact]
		public void GenericBindingHearsTypedViewModel()
		{
			var name = Child("Name", hero.transform).AddComponent<HeroName>();
			name.ViewModel = hero;
			Activate();

			hero.Set(new Hero { Name = "Ann" });
			Assert.Equal("Ann", name.Text);
		}
	}
}
