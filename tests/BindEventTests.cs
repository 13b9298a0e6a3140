/*
 * Tests for the event, method, dropdown and text bindings. Each test builds its binding under a
 * HeroViewModel, or under a MVVMViewModelWrapper standing for one, and chooses sources by
 * Owner/Member paths. It then activates the scene and drives it through view model Sets, toggles
 * and activity changes. Listen collects VMEvent payloads, and the two counting subclasses record
 * how often the method-binding hooks fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace VM.MVVM.Tests
{
	/// <summary>
	/// Records the hooks of the abstract method binding: WasEnabled shows OnEnabled ran during
	/// activation, and Changes counts view model change notifications.
	/// </summary>
	public class CountingBindMethod : MVVMBindMethodAbstract
	{
		public int Changes;
		public bool WasEnabled;

		protected override void OnEnabled()
		{
			WasEnabled = true;
		}

		protected override void OnViewModelChanged()
		{
			Changes++;
		}
	}

	/// <summary>
	/// Keeps the same count on the concrete MVVMBindMethod, so both kinds can be checked against
	/// one sequence of changes.
	/// </summary>
	public class CountingMethod : MVVMBindMethod
	{
		public int Changes;

		protected override void OnViewModelChanged()
		{
			Changes++;
		}
	}

	public class BindEventTests : SceneTest
	{
		private readonly HeroViewModel Hero;

		public BindEventTests()
		{
			Hero = Child("Hero", Canvas.transform).AddComponent<HeroViewModel>();
		}

		/// <summary>
		/// A pure property is not a component. It is built from a transform, and its source is
		/// chosen among the view model properties seen from that transform.
		/// </summary>
		private MVVMBindPureProperty Parameter(Transform parent, string source)
		{
			var parameter = new MVVMBindPureProperty(parent);
			parameter.Source = Choose<Tuple<Component, string>>(parameter.GetViewModelProperties(), source);
			return parameter;
		}

		/// <summary>
		/// The wrapper is given HeroViewModel's type name so bindings under it can pick Slot/Heal
		/// and Slot/Name; wrapper.Set chooses later which view model it forwards.
		/// </summary>
		private MVVMViewModelWrapper Slot()
		{
			var wrapper = Child("Slot", Canvas.transform).AddComponent<MVVMViewModelWrapper>();
			SetSerialized(wrapper, "WrappingTypeName", typeof(HeroViewModel).AssemblyQualifiedName);
			return wrapper;
		}

		/// <summary>
		/// Each payload is added in arrival order, and the returned list lets asserts check both
		/// count and values.
		/// </summary>
		private List<string> Listen(VMEvent<string> vmEvent)
		{
			var received = new List<string>();
			vmEvent.EventInvoked += received.Add;
			return received;
		}

		[Fact]
		public void DropdownKeepsSelectionWhenOptionsAreReplaced()
		{
			var binding = Child("Dropdown", Hero.transform, typeof(TMP_Dropdown)).AddComponent<MVVMBindDropdown>();
			binding.Source = Choose<Tuple<Component, string>>(binding.GetViewModelProperties(), "Hero/Items");
			Activate();
			var dropdown = binding.GetComponent<TMP_Dropdown>();

			Hero.Set(new Hero { Items = { "a", "b", "c" } });
			// Replacing options a, b, c with x, y, z must keep the selected index 2, which now
			// points at z.
			dropdown.value = 2;
			Hero.Set(new Hero { Items = { "x", "y", "z" } });
			Assert.Equal(new[] { "x", "y", "z" }, dropdown.options.Select(option => option.text));
			Assert.Equal(2, dropdown.value);
		}

		[Fact]
		public void InvokeEventSendsBoundValue()
		{
			var binding = Child("Sender", Hero.transform).AddComponent<MVVMBindEvent>();
			binding.Source = Choose<Tuple<Component, string>>(binding.GetViewModelProperties(), "Hero/Name");
			var vmEvent = ScriptableObject.CreateInstance<VMEvent<string>>();
			SetSerialized(binding, "Event", vmEvent);
			var received = Listen(vmEvent);
			Activate();

			Hero.Set(new Hero { Name = "Ann" });
			// InvokeEvent sends the bound Name as it is at call time, exactly once.
			binding.InvokeEvent();
			Assert.Equal(new[] { "Ann" }, received);
		}

		[Fact]
		public void ToggleInvokesOnOrOffEventWithParameters()
		{
			var binding = Child("Toggle", Hero.transform, typeof(Toggle)).AddComponent<MVVMBindToggleEvent>();
			var on = ScriptableObject.CreateInstance<VMEvent<string>>();
			var off = ScriptableObject.CreateInstance<VMEvent<string>>();
			// Each description gets its own parameter bound to Hero/Name, so the on and off events
			// can be checked separately.
			binding.OnEvent = new MVVMBindToggleEvent.EventDescription();
			binding.OffEvent = new MVVMBindToggleEvent.EventDescription();
			SetSerialized(binding.OnEvent, "Parameters", new List<MVVMBindPureProperty> { Parameter(binding.transform, "Hero/Name") });
			SetSerialized(binding.OnEvent, "Event", on);
			SetSerialized(binding.OffEvent, "Parameters", new List<MVVMBindPureProperty> { Parameter(binding.transform, "Hero/Name") });
			SetSerialized(binding.OffEvent, "Event", off);
			List<string> onReceived = Listen(on), offReceived = Listen(off);
			Activate();
			Hero.Set(new Hero { Name = "Ann" });
			var toggle = binding.GetComponent<Toggle>();

			// Toggle.isOn raises onValueChanged only when the state changes. True must reach only
			// the on event and false only the off event, each carrying the current Name.
			toggle.isOn = true;
			Assert.Equal(new[] { "Ann" }, onReceived);
			Assert.Empty(offReceived);
			toggle.isOn = false;
			Assert.Equal(new[] { "Ann" }, onReceived);
			Assert.Equal(new[] { "Ann" }, offReceived);
		}

		[Fact]
		public void ViewEventCallsViewModelMethod()
		{
			var binding = Child("Toggle", Hero.transform, typeof(Toggle)).AddComponent<MVVMBindMethod>();
			binding.Event = Choose<Tuple<Component, MemberInfo>>(binding.GetViewEventProperties(), "Toggle/onValueChanged");
			binding.Source = Choose<Tuple<Component, string>>(binding.GetViewModelMethods(), "Hero/Heal");
			Activate();
			var hero = new Hero();
			Hero.Set(hero);

			// Toggling on calls Heal on the hero set just above, so its Heals goes from 0 to 1.
			binding.GetComponent<Toggle>().isOn = true;
			Assert.Equal(1, hero.Heals);
		}

		[Fact]
		public void MethodBindingSubclassSeesViewModelChanges()
		{
			var binding = Child("Counter", Hero.transform).AddComponent<CountingBindMethod>();
			binding.Source = Choose<Tuple<Component, string>>(binding.GetViewModelMethods(), "Hero/Heal");
			Activate();
			// Activation alone must already have run OnEnabled, before any model is set.
			Assert.True(binding.WasEnabled);

			Hero.Set(new Hero());
			Assert.Equal(1, binding.Changes);
		}

		[Fact]
		public void WrappedMethodBindingsHearOnlyTheirViewModelWhileEnabledAndWaitForOne()
		{
			var wrapper = Slot();
			var second = Child("Second", Canvas.transform).AddComponent<HeroViewModel>();
			var view = Child("View", wrapper.transform, typeof(Toggle));
			var method = view.AddComponent<CountingMethod>();
			method.Event = Choose<Tuple<Component, MemberInfo>>(method.GetViewEventProperties(), "Toggle/onValueChanged");
			method.Source = Choose<Tuple<Component, string>>(method.GetViewModelMethods(), "Slot/Heal");
			var counter = view.AddComponent<CountingBindMethod>();
			counter.Source = Choose<Tuple<Component, string>>(counter.GetViewModelMethods(), "Slot/Heal");
			Activate();
			var toggle = view.GetComponent<Toggle>();

			// This toggle comes before the wrapper holds any view model, so it must call nothing.
			// The steps below then expect each binding to count two changes in all. Changes made
			// while view is inactive, and Hero.Set once the wrapper has moved to second, are
			// expected not to add to that. The single Heal on model must come from toggle.isOn =
			// false, once second holds model.
			toggle.isOn = true;
			wrapper.Set(Hero);
			view.SetActive(false);
			wrapper.Set(second);
			second.Set(new Hero());
			view.SetActive(true);
			Hero.Set(new Hero());
			var model = new Hero();
			second.Set(model);
			toggle.isOn = false;
			Assert.Equal(new[] { 2, 2 }, new[] { method.Changes, counter.Changes });
			Assert.Equal(1, model.Heals);
		}

		[Fact]
		public void WrappedParameterHearsEachChangeOnceAfterReEnable()
		{
			var wrapper = Slot();
			var label = Child("Label", wrapper.transform, typeof(TextMeshProUGUI));
			var binding = label.AddComponent<MVVMBindTextExperimental>();
			binding.Text = "{name}";
			var name = Parameter(label.transform, "Slot/Name");
			int heard = 0;
			name.EventViewModelPropertyChanged += () => heard++;
			SetSerialized(binding, "TextMeshProUGUI", label.GetComponent<TextMeshProUGUI>());
			SetSerialized(binding, "Parameters", new Dictionary<string, MVVMBindPureProperty> { { "name", name } });
			Activate();

			// Disabling and re-enabling the label must not leave a doubled subscription, so after
			// all these steps heard ends at 1 and {name} is filled with Ann.
			wrapper.Set(Hero);
			label.SetActive(false);
			label.SetActive(true);
			Hero.Set(new Hero { Name = "Ann" });
			Assert.Equal(1, heard);
			Assert.Equal("Ann", label.GetComponent<TextMeshProUGUI>().text);
		}

		[Fact]
		public void PlaceholdersAreFilledFromBoundParameters()
		{
			var label = Child("Label", Hero.transform, typeof(TextMeshProUGUI));
			var binding = label.AddComponent<MVVMBindTextExperimental>();
			binding.Text = "{name} of rank {rank} meets {friend}";
			SetSerialized(binding, "TextMeshProUGUI", label.GetComponent<TextMeshProUGUI>());
			SetSerialized(binding, "Parameters", new Dictionary<string, MVVMBindPureProperty>
			{
				{ "name", Parameter(label.transform, "Hero/Name") },
				{ "rank", Parameter(label.transform, "Hero/Level") },
				{ "friend", new MVVMBindPureProperty(label.transform) },
			});
			Activate();

			Hero.Set(new Hero { Name = "Ann", Level = 3 });
			Assert.Equal("Ann of rank 3 meets {friend}", label.GetComponent<TextMeshProUGUI>().text);
			// A Hero with no Name gives an empty name rather than the earlier Ann, while rank
			// moves to 4.
			Hero.Set(new Hero { Level = 4 });
			Assert.Equal(" of rank 4 meets {friend}", label.GetComponent<TextMeshProUGUI>().text);
		}
	}
}
