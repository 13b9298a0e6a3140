/*
 * Tests for the collection bindings under a scene hero view model. Each test builds an element
 * prefab, binds a list child to the hero's Items, activates the scene, then sets Hero models and
 * reads back the texts shown under the list. EchoViewModel feeds a change back into its owner from
 * inside an element's Set, to check that a recalculation already running is not restarted.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace VM.MVVM.Tests
{
	/// <summary>
	/// Element view for the property collection. Set writes each item straight into the text that
	/// RequireComponent puts beside it, which is what Shown reads back.
	/// </summary>
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class Caption : MonoBehaviour, IPropertyView<string>
	{
		public void Set(string text) => GetComponent<TextMeshProUGUI>().text = text;
	}

	/// <summary>
	/// An element whose Set raises a change on its owner, at most ten times.
	/// </summary>
	public class EchoViewModel : MVVMGenericDefaultViewModel<string>
	{
		/// <summary>
		/// Owner is a scene object outside the prefab, so Cloning keeps the same reference in every
		/// copy rather than re-pointing it.
		/// </summary>
		public HeroViewModel Owner;
		public Hero Echo;

		public override void Set(string model)
		{
			base.Set(model);
			// Heals is compared before it is incremented, so each Set adds one, and from the
			// eleventh call on the owner is no longer re-raised; this bound keeps a re-entrant
			// loop finite.
			if (Echo.Heals++ < 10)
			{
				Owner.Set(Echo);
			}
		}
	}

	public class BindCollectionTests : SceneTest
	{
		private readonly HeroViewModel hero;

		public BindCollectionTests()
		{
			hero = Child("Hero", Canvas.transform).AddComponent<HeroViewModel>();
		}

		private T List<T>(MonoBehaviour element) where T : MVVMBindAbstract
		{
			// Elements are instantiated under the list's own transform, so childCount and Shown
			// see the list's elements and nothing else.
			var list = Child("Items", hero.transform).AddComponent<T>();
			list.Source = Choose<Tuple<Component, string>>(list.GetViewModelProperties(), "Hero/Items");
			SetSerialized(list, "ElementPrefab", element);
			SetSerialized(list, "InstantiateTransform", list.transform);
			return list;
		}

		private MVVMBindCollection ItemList()
		{
			var item = Prefab("Item", typeof(ItemViewModel));
			// Each Item element carries a Name label bound to its own item, so element texts
			// mirror the Items strings in order.
			var name = Child("Name", item.transform, typeof(TextMeshProUGUI)).AddComponent<MVVMBindTextMeshPro>();
			name.Source = Choose<Tuple<Component, string>>(name.GetViewModelProperties(), "Item/Name");
			return List<MVVMBindCollection>(item.GetComponent<ItemViewModel>());
		}

		private static string[] Shown(Component list) => list.GetComponentsInChildren<TextMeshProUGUI>().Select(text => text.text).ToArray();

		[Fact]
		public void CollectionShowsOneElementPerItem()
		{
			var list = ItemList();
			var finished = new UnityEvent();
			int calls = 0;
			finished.AddListener(() => calls++);
			// The finished event is expected once for the single Set below, after both elements
			// exist.
			SetSerialized(list, "InvokeEventBindingCollectionFinished", true);
			SetSerialized(list, "EventBindingCollectionFinished", finished);
			Activate();

			hero.Set(new Hero { Items = { "sword", "shield" } });
			Assert.Equal(new[] { "sword", "shield" }, Shown(list));
			Assert.Equal(1, calls);
		}

		[Fact]
		public void ReusedElementsKeepItemOrderAndNullClears()
		{
			var list = ItemList();
			Activate();

			hero.Set(new Hero { Items = { "a", "b", "c" } });
			// Shrinking from three items to one and growing back to three must reuse the elements
			// already made, so exactly three children stay under the list.
			hero.Set(new Hero { Items = { "d" } });
			Assert.Equal(new[] { "d" }, Shown(list));
			hero.Set(new Hero { Items = { "e", "f", "g" } });
			Assert.Equal(new[] { "e", "f", "g" }, Shown(list));
			Assert.Equal(3, list.transform.childCount);
			// A null Items clears what is shown rather than failing.
			hero.Set(new Hero { Items = null });
			Assert.Empty(Shown(list));
		}

		[Fact]
		public void ChangeRaisedByElementIsIgnored()
		{
			var echo = Prefab("Echo", typeof(EchoViewModel)).GetComponent<EchoViewModel>();
			var model = new Hero { Items = { "a", "b" } };
			echo.Owner = hero;
			echo.Echo = model;
			var list = List<MVVMBindCollection>(echo);
			Activate();

			// With two items, each element's Set adds one to model.Heals and calls hero.Set again.
			// Those nested changes arrive during the recalculation, are logged as the warning
			// below and create no further elements, which leaves Heals at 2.
			hero.Set(model);
			Assert.Equal(2, model.Heals);
			Assert.Equal(2, list.GetComponentsInChildren<EchoViewModel>().Length);
			Assert.Contains("Warning: MVVMBindCollection[Items].OnViewModelChanged: collection recalculation is already in progress", Log);
		}

		[Fact]
		public void PropertyCollectionSetsOneViewPerItemInItemOrderAfterShrinkAndGrow()
		{
			var list = List<MVVMBindPropertyCollection>(Prefab("Caption", typeof(Caption)).GetComponent<Caption>());
			Activate();

			hero.Set(new Hero { Items = { "a", "b", "c" } });
			Assert.Equal(new[] { "a", "b", "c" }, Shown(list));
			hero.Set(new Hero { Items = { "d" } });
			// Growing to four, one past the earlier peak of three, needs one new element on top of
			// the reused ones, still in item order.
			hero.Set(new Hero { Items = { "e", "f", "g", "h" } });
			Assert.Equal(new[] { "e", "f", "g", "h" }, Shown(list));
		}
	}
}
